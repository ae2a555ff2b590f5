/*
 * Builds a Remote Desktop connection file for a virtual machine, writes it to the temp folder and
 * opens it with mstsc. CreateRdp drives the work: it encrypts the password through GetRdpPassWord
 * and Protect, joins a fixed block of settings with lines chosen by its arguments and by flags
 * read from Vars.Instance, then starts the client. Each appended setting begins with CRLF because
 * the text before it never ends with one.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;


namespace norsanor.Froms
{
    public class RdpClient
    {
        private static byte[] s_aditionalEntropy;

        /// <summary>
        /// Encrypts the UTF-16 bytes of the password with DPAPI and renders the result as uppercase
        /// hex, the form the password 51:b setting holds.
        /// </summary>
        private string GetRdpPassWord(string pw)
        {
            byte[] encPw = Protect(Encoding.Unicode.GetBytes(pw));
            string pwHex = string.Empty;
            foreach (var ePw in encPw)
            {
                // Each byte becomes exactly two digits, so 0x0A gives "0A" and the string length
                // is twice the encrypted length.
                pwHex += ePw.ToString("X2");
            }
            return pwHex;
        }


        /// <summary>
        /// Returns the DPAPI blob, or null after logging to the console when encryption throws a
        /// CryptographicException.
        /// </summary>
        private static byte[] Protect(byte[] data)
        {
            try
            {
                // LocalMachine scope means any user on this computer can decrypt the blob, not
                // only the current user.
                return ProtectedData.Protect(data, s_aditionalEntropy, DataProtectionScope.LocalMachine);
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("Data was not encrypted. An error occurred.");
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        public void CreateRdp(bool hyperv, string vmid, string vmip, string username, string pass)
        {
            string pw = GetRdpPassWord(pass);
            string rdp =
"session bpp:i:32\r\n" +
"compression:i:1\r\n" +
"keyboardhook:i:2\r\n" +
"audiocapturemode:i:1\r\n" +
"videoplaybackmode:i:1\r\n" +
"connection type:i:7\r\n" +
"networkautodetect:i:0\r\n" +
"bandwidthautodetect:i:1\r\n" +
"enableworkspacereconnect:i:0\r\n" +
"disable wallpaper:i:0\r\n" +
"allow font smoothing:i:0\r\n" +
"allow desktop composition:i:0\r\n" +
"disable full window drag:i:1\r\n" +
"disable menu anims:i:1\r\n" +
"disable themes:i:0\r\n" +
"disable cursor setting:i:0\r\n" +
"bitmapcachepersistenable:i:1\r\n" +
"audiomode:i:0\r\n" +
"redirectlocation:i:1\r\n" +
"redirectcomports:i:1\r\n" +
"redirectsmartcards:i:1\r\n" +
"redirectwebauthn:i:1\r\n" +
"autoreconnection enabled:i:1\r\n" +
"prompt for credentials:i:0\r\n" +
"negotiate security layer:i:1\r\n" +
"remoteapplicationmode:i:0\r\n" +
"shell working directory:s:\r\n" +
"promptcredentialonce:i:0\r\n" +
"use redirection server name:i:0\r\n" +
"rdgiskdcproxy:i:0\r\n" +
"kdcproxyname:s:\r\n" +
"enablerdsaadauth:i:0";
            #region RDP会话
            // vmip is written as given; no host or port validation happens here.
            rdp += "\r\n" + "full address:s:" + vmip;
            
            // Hyper-V connections go through the VM's id in pcb on port 2179 rather than straight
            // to the address. The two branches differ only in the EnhancedMode=1 suffix on pcb.
            if (hyperv)
            {
                if (Vars.Instance.enhance_mode)
                {
                    rdp += "\r\n" + "pcb:s:" + vmid + ";EnhancedMode=1" + "\r\n" + @"server port:i:2179" + "\r\n" + "negotiate security layer: i: 0" + "\r\npassword 51:b:" + pw + "\r\n" + "username:s:" + username;
                }
                else
                {
                    rdp += "\r\n" + "pcb:s:" + vmid + "\r\n" + @"server port:i:2179" + "\r\n" + "negotiate security layer: i: 0" + "\r\npassword 51:b:" + pw + "\r\n" + "username:s:" + username;
                }
            }

            #endregion

            #region 窗口属性
            // Windowed sessions use three quarters of the primary screen's working area, so
            // 1920x1040 gives 1440x780. The int casts drop any fraction.
            double width = Screen.PrimaryScreen.WorkingArea.Width * 0.75;
            double height = Screen.PrimaryScreen.WorkingArea.Height * 0.75;

            if (!Vars.Instance.fullscreen)
            {
                rdp += "\r\n" + "desktopwidth:i:" + (int)width + "\r\n" + "desktopheight:i:" + (int)height + "\r\n" + "use multimon:i:0" + "\r\n" + "screen mode id:i:4";
            }
            else
            {
                rdp += "\r\n"  + "use multimon:i:1" + "\r\n" + "screen mode id:i:0";

            }
            if (!Vars.Instance.bar)
            {
                rdp += "\r\n" + "displayconnectionbar:i:0";
            }
            else
            {
                rdp += "\r\n"  + "displayconnectionbar:i:1";
            }

            #endregion

            #region 连接属性
            if (Vars.Instance.RedirectClipboard)
            {
                rdp += "\r\n" + "redirectclipboard:i:1";
            }
            else
            {
                rdp += "\r\n" + "redirectclipboard:i:0";
            }
            // Drive redirection is only switched on; when the flag is off nothing is written and
            // the client's defaults apply.
            if (Vars.Instance.RedirectDrives)
            {
                rdp += "\r\n" + "camerastoredirect:s:*" + "\r\n"  + "devicestoredirect:s:*" + "\r\n" + "redirectposdevices:i:0" + "\r\n" + "usbdevicestoredirect:s:*" + "\r\n" + "redirectprinters:i:1" + "\r\n" + "drivestoredirect:s:*";
            }

            #endregion

            // The file name comes from vmid alone, so a second call for the same VM overwrites the
            // earlier file.
            string rdpFileName = vmid + ".rdp";
            string rdpFilePath = Path.Combine(Path.GetTempPath(), rdpFileName);
            Console.WriteLine("RDP文件路径: " + rdpFilePath);
            // Exceptions from writing the file are not caught here and reach the caller, unlike a
            // failed client launch below.
            File.WriteAllText(rdpFilePath, rdp);
            try
            {
                // The path is quoted so temp folders containing spaces stay one argument.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "mstsc.exe",
                    Arguments = "\"" + rdpFilePath + "\" /admin"
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("启动RDP连接时发生错误: " + ex.Message);
            }
        }
    }
}
