/*
 * Saves the client's settings from the shared Vars.Instance object to an INI-style text file in
 * the parent folder of the user's Documents folder, and reads them back. The password is stored as
 * Base64 AES ciphertext through the nested AesHelper. Load_config is the entry point: when the
 * file is absent it has Save_config write the current values; otherwise it parses key=value lines
 * into Vars.Instance and accepts only allowed values for some keys. While loading RdpTool it asks
 * GetRealWindowsVersion for a numeric Windows version, which logs through Consolelog. Save and
 * load failures are shown to the user in a message box and are not thrown.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace norsanor.Froms
{
    /// <summary>
    /// Instances exist only so that the instance method GetRealWindowsVersion can be called; every
    /// other member is static.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Rebuilds the whole file from Vars.Instance on every call, so any lines added by hand are
        /// lost. showMessage controls only the success box; a failure always shows an error box.
        /// </summary>
        public static void Save_config(bool showMessage)
        {

            // Path.GetDirectoryName of the Personal folder gives its parent, e.g.
            // C:\Users\name\Documents gives C:\Users\name. Load_config computes the same path and
            // must stay in step with this line.
            Vars.Instance.configfile = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Personal)) + "\\pxvdiconfig.ini";
            try
            {
                StringBuilder iniContent = new StringBuilder();
                string password = "";
                // A null or empty password is written as an empty Password= line, which
                // Load_config skips, and is never encrypted.
                if (!string.IsNullOrEmpty(Vars.Instance.Password))
                {
                    // If encryption fails, AesHelper.Encrypt returns its input, so the line then
                    // holds the password as entered.
                    password = AesHelper.Encrypt(Vars.Instance.Password);
                }
                iniContent.AppendLine("[Settings]");
                iniContent.AppendLine("Username=" + Vars.Instance.Username);
                iniContent.AppendLine("Password=" + password);
                // Booleans are written by ToString as True or False, which bool.TryParse reads
                // back regardless of case.
                iniContent.AppendLine($"Fullscreen={Vars.Instance.fullscreen}");
                iniContent.AppendLine("Server=" + Vars.Instance.server);
                iniContent.AppendLine("Welcome=" + Vars.Instance.welcome);
                iniContent.AppendLine("Footer=" + Vars.Instance.footer);
                iniContent.AppendLine($"SaveUser={Vars.Instance.save_user}");
                iniContent.AppendLine($"EnhanceMode={Vars.Instance.enhance_mode}");
                iniContent.AppendLine($"RdpSecurityMode={Vars.Instance.rdp_security_mode}");
                iniContent.AppendLine("PreferredConnection=" + Vars.Instance.preferred_connection);
                iniContent.AppendLine("RdpTool=" + Vars.Instance.rdp_tool);
                iniContent.AppendLine($"Bar={Vars.Instance.bar}");
                iniContent.AppendLine($"Autostart={Vars.Instance.autostart}");
                iniContent.AppendLine($"RedirectClipboard={Vars.Instance.RedirectClipboard}");
                iniContent.AppendLine($"RedirectDrives={Vars.Instance.RedirectDrives}");
                // WriteAllText replaces any existing file in one call.
                File.WriteAllText(Vars.Instance.configfile, iniContent.ToString());
                if (showMessage) System.Windows.Forms.MessageBox.Show("配置文件已保存", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("保存配置文件失败: " + ex.Message, "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Keys are matched case-sensitively and unknown keys are ignored. If a key appears twice,
        /// the later line wins, because each match simply overwrites its field.
        /// </summary>
        public static void Load_config()
        {
            Vars.Instance.configfile = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Personal)) + "\\pxvdiconfig.ini";
            try
            {
                // On a first run this writes the defaults now held in Vars.Instance so that later
                // loads find a file; nothing is read in that case.
                if (!File.Exists(Vars.Instance.configfile))
                {
                    Save_config(false);
                    return;
                }
                string[] lines = File.ReadAllLines(Vars.Instance.configfile);
                foreach (string line in lines)
                {
                    // Lines starting with ; or # are comments. The [Settings] header has no =, so
                    // the check below drops it.
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith(";") || line.StartsWith("#"))
                        continue;
                    int equalsIndex = line.IndexOf('=');
                    // An equalsIndex of 0 means an empty key and -1 means no = at all; both lines
                    // are dropped. Splitting at the first = keeps later = signs in the value, e.g.
                    // Footer=a=b gives the value a=b.
                    if (equalsIndex <= 0)
                        continue;
                    string key = line.Substring(0, equalsIndex).Trim();
                    string value = line.Substring(equalsIndex + 1).Trim();
                    switch (key)
                    {
                        case "Username":
                            Vars.Instance.Username = value;
                            break;
                        case "Password":
                            // An empty value leaves any password already in Vars.Instance
                            // untouched.
                            if (string.IsNullOrEmpty(value)) break;
                            // Decrypt returns its input when decryption fails, so a password
                            // stored in plain text is used as is.
                            Vars.Instance.Password = AesHelper.Decrypt(value);
                            break;
                        case "Fullscreen":
                            // bool.TryParse sets the field to false when the text is not a
                            // boolean, so here and for the other boolean keys a bad entry turns
                            // the setting off instead of keeping its earlier value.
                            bool.TryParse(value, out Vars.Instance.fullscreen);
                            break;
                        case "Server":
                            Vars.Instance.server = value;
                            if (!string.IsNullOrEmpty(Vars.Instance.server) &&
                                !Vars.Instance.server.StartsWith("http://") &&
                                !Vars.Instance.server.StartsWith("https://"))
                            {
                                Vars.Instance.server = "https://" + Vars.Instance.server;
                            }
                            break;
                        case "Welcome":
                            Vars.Instance.welcome = value;
                            break;
                        case "Footer":
                            Vars.Instance.footer = value;
                            break;
                        case "SaveUser":
                            bool.TryParse(value, out Vars.Instance.save_user);
                            break;
                        case "EnhanceMode":
                            bool.TryParse(value, out Vars.Instance.enhance_mode);
                            break;
                        case "RdpSecurityMode":
                            // Only 0, 1 and 2 are taken; non-numeric or out-of-range values leave
                            // rdp_security_mode unchanged.
                            if (int.TryParse(value, out int mode) && mode >= 0 && mode <= 2)
                                Vars.Instance.rdp_security_mode = mode;
                            break;
                        case "PreferredConnection":
                            // Any value other than console or rdp is ignored, leaving the previous
                            // preference.
                            if (value == "console" || value == "rdp")
                                Vars.Instance.preferred_connection = value;
                            break;
                        case "RdpTool":
                            if (value == "mstsc" || value == "axrdp")
                            {
                                // Where GetRealWindowsVersion reports 63 or less, the stored tool
                                // is replaced by mstsc. For an unrecognised product name the
                                // result comes from OSVersion, e.g. 6.1 gives 61. After an error
                                // the result is 62. Both of these also force mstsc.
                                int systemver = new Config().GetRealWindowsVersion();
                                if (systemver <= 63)
                                    Vars.Instance.rdp_tool = "mstsc";
                                else
                                    Vars.Instance.rdp_tool = value;
                            }
                            break;
                        case "Bar":
                            bool.TryParse(value, out Vars.Instance.bar);
                            break;
                        case "Autostart":
                            bool.TryParse(value, out Vars.Instance.autostart);
                            break;
                        case "RedirectClipboard":
                            bool.TryParse(value, out Vars.Instance.RedirectClipboard);
                            break;
                        case "RedirectDrives":
                            bool.TryParse(value, out Vars.Instance.RedirectDrives);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop at once, so keys already read keep their new values
                // and later keys keep their old ones.
                System.Windows.Forms.MessageBox.Show("加载配置文件失败: " + ex.Message, "错误", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Maps the registry product name to a number: Vista 60, 7 61, 8 62 and 8.1 63. Windows 10
        /// or 11 maps to 99, 100 or 101 by ReleaseId. Any other name falls back to Major*10+Minor
        /// of Environment.OSVersion.
        /// </summary>
        public int GetRealWindowsVersion()
        {
            try
            {
                string productName = string.Empty;
                string buildNumber = string.Empty;
                string releaseId = string.Empty;
                // OpenSubKey returns null when the key is missing; all three strings then stay
                // empty and detection goes to the OSVersion fallback.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    if (key != null)
                    {
                        // These casts expect string values; a value of another registry type
                        // throws, and the catch turns that into 62.
                        productName = (string)key.GetValue("ProductName", string.Empty);
                        buildNumber = (string)key.GetValue("CurrentBuild", string.Empty);
                        releaseId = (string)key.GetValue("ReleaseId", string.Empty);
                    }
                }
                Consolelog("注册表信息: ProductName=" + productName + ", CurrentBuild=" + buildNumber + ", ReleaseId=" + releaseId);
                if (productName.Contains("Windows 10") || productName.Contains("Windows 11"))
                {
                    int releaseIdNum = 0;
                    // A ReleaseId up to 1909 gives 99, 2006 and above gives 101, and values in
                    // between such as 2004 give 100. A missing ReleaseId gives 99. A non-numeric
                    // one makes int.Parse throw, so the method returns 62.
                    if (releaseId != string.Empty)
                    {
                        releaseIdNum = int.Parse(releaseId);
                        if (releaseIdNum <= 1909)
                        {
                            return 99;
                        }
                        else if (releaseIdNum >= 2006)
                        {
                            return 101;
                        }
                        else if (releaseIdNum < 2006)
                        {
                            return 100;
                        }
                        else
                        {
                            return 99;
                        }
                    }
                    else
                    {
                        return 99;
                    }
                }
                else if (productName.Contains("Windows 8.1"))
                {
                    // This branch must stay ahead of the Windows 8 test. Any name containing
                    // Windows 8.1 also contains Windows 8 and would otherwise get 62.
                    System.Console.WriteLine("检测到Windows 8.1");
                    return 63;
                }
                else if (productName.Contains("Windows 8"))
                {
                    System.Console.WriteLine("检测到Windows 8");
                    return 62;
                }
                else if (productName.Contains("Windows 7"))
                {
                    System.Console.WriteLine("检测到Windows 7");
                    return 61;
                }
                else if (productName.Contains("Windows Vista"))
                {
                    System.Console.WriteLine("检测到Windows Vista");
                    return 60;
                }
                else
                {
                    // 如果以上检测都失败，尝试使用Environment.OSVersion
                    System.Version version = System.Environment.OSVersion.Version;
                    // For example, version 6.3 gives 63 and 10.0 gives 100.
                    int calculatedVersion = (version.Major * 10 + version.Minor);
                    System.Console.WriteLine($"使用Environment.OSVersion: {version.Major}.{version.Minor}.{version.Build}");
                    return calculatedVersion;
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("版本检测错误: " + ex.Message);
                // Any exception, including a failed log write in Consolelog, yields 62, which
                // Load_config treats as low enough to force mstsc.
                return 62;
            }
        }
        /// <summary>
        /// Writes the message with a local timestamp to the console and appends it to garrovio.log,
        /// in the same folder as the config file. AppendAllText creates the file when it is absent,
        /// and exceptions are not caught here, so they reach the caller.
        /// </summary>
        public static void Consolelog(string message)
        {
            string logDirectory = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            string logFilePath = logDirectory + "\\garrovio.log";

            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Console.WriteLine($"{time} {message}");
            // Each entry ends with \n alone, not with the Windows CRLF pair.
            File.AppendAllText(logFilePath, $"{time} {message}\n");
        }

        /// <summary>
        /// Uses AES with a fixed 16-byte key and IV, CBC mode and PKCS7 padding. The static Encrypt
        /// and Decrypt wrap the instance methods and fall back to their input.
        /// </summary>
        public class AesHelper
        {
            private static readonly byte[] AES_KEY = new byte[]
            {
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
            };
            private static readonly byte[] AES_IV = new byte[]
            {
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
            };
            /// <summary>
            /// Returns the Base64 ciphertext, or an empty string on empty input or on failure.
            /// PKCS7 pads to whole 16-byte blocks: a 5-byte UTF-8 password gives 16 bytes and 24
            /// Base64 characters, and a 16-byte one gives 32 bytes and 44 characters.
            /// </summary>
            public string EncryptAES(string plainText)
            {
                if (string.IsNullOrEmpty(plainText))
                    return "";
                try
                {
                    byte[] encryptedBytes;
                    using (Aes aes = Aes.Create())
                    {
                        aes.Key = AES_KEY;
                        aes.IV = AES_IV;
                        aes.Mode = CipherMode.CBC;
                        aes.Padding = PaddingMode.PKCS7;
                        ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                        using (MemoryStream msEncrypt = new MemoryStream())
                        {
                            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                            {
                                using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                                {
                                    // StreamWriter encodes as UTF-8 by default, and the
                                    // StreamReader in DecryptAES reads it back with the same
                                    // default.
                                    swEncrypt.Write(plainText);
                                }
                            }
                            // ToArray is called only after the CryptoStream has been disposed,
                            // because disposal writes the final padded block; reading earlier
                            // would lose it.
                            encryptedBytes = msEncrypt.ToArray();
                        }
                    }
                    return Convert.ToBase64String(encryptedBytes);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("加密失败: " + ex.Message);
                    return "";
                }
            }
            /// <summary>
            /// Reverses EncryptAES. Invalid Base64, a wrong length or bad padding throws and is
            /// reported as an empty string, which callers cannot tell apart from an empty
            /// plaintext.
            /// </summary>
            public string DecryptAES(string cipherText)
            {
                if (string.IsNullOrEmpty(cipherText))
                    return "";
                try
                {
                    byte[] buffer = Convert.FromBase64String(cipherText);
                    string plaintext = null;
                    using (Aes aes = Aes.Create())
                    {
                        aes.Key = AES_KEY;
                        aes.IV = AES_IV;
                        aes.Mode = CipherMode.CBC;
                        aes.Padding = PaddingMode.PKCS7;
                        // 创建解密器
                        ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                        using (MemoryStream msDecrypt = new MemoryStream(buffer))
                        {
                            using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                            {
                                using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                                {
                                    plaintext = srDecrypt.ReadToEnd();
                                }
                            }
                        }
                    }
                    return plaintext;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("解密失败: " + ex.Message);
                    return "";
                }
            }

            // 静态方法，方便使用
            public static string Encrypt(string plainText)
            {
                try
                {
                    // EncryptAES already catches its own errors, so the fallback here mostly comes
                    // from its empty result. A null or empty input is returned as given, and a
                    // failed encryption returns the plain text unchanged.
                    AesHelper helper = new AesHelper();
                    string result = helper.EncryptAES(plainText);
                    // 如果加密失败返回原文本
                    return string.IsNullOrEmpty(result) ? plainText : result;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("静态加密方法失败: " + ex.Message);
                    return plainText;
                }
            }

            // 静态解密方法
            public static string Decrypt(string cipherText)
            {
                try
                {
                    // An empty result also falls back to the input, so text that is not valid
                    // ciphertext, such as a password saved in plain text, comes back unchanged.
                    AesHelper helper = new AesHelper();
                    string result = helper.DecryptAES(cipherText);
                    // 如果解密失败返回原文本
                    return string.IsNullOrEmpty(result) ? cipherText : result;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("静态解密方法失败: " + ex.Message);
                    return cipherText;
                }
            }
        }
    }
}
