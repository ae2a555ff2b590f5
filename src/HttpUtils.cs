using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using norsanor.Froms;

namespace norsanor
{
    /// <summary>
    /// Requests to the API server. The body comes back whatever the HTTP status, since the callers
    /// read status, data and message from it; null means that no response came.
    /// </summary>
    public static class HttpUtils
    {
        private static readonly HttpClient client = new HttpClient();

        public static Task<string> GetAsync(string url, string token)
        {
            return SendAsync(new HttpRequestMessage(HttpMethod.Get, url), token);
        }

        public static Task<string> PostFormAsync(string url, Dictionary<string, string> form, string token)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Content = new FormUrlEncodedContent(form);
            return SendAsync(request, token);
        }

        /// <summary>
        /// The host part of a URL, e.g. "https://vdi.example.com:8443/api" gives "vdi.example.com".
        /// </summary>
        public static string ExtractDomainOrIp(string url)
        {
            return new Uri(url).Host;
        }

        private static async Task<string> SendAsync(HttpRequestMessage request, string token)
        {
            try
            {
                if (!string.IsNullOrEmpty(token))
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Config.Consolelog("请求失败: " + request.RequestUri + " " + ex.Message);
                return null;
            }
        }
    }
}
