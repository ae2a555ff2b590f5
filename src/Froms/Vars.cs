/*
 * Holds the application's settings and session values as public fields on one lazily created
 * object. Other code reads and writes these fields through Instance.
 */
namespace norsanor.Froms
{
    public class Vars
    {

        public static Vars _Instance;

        public string Username;
        public string Password;
        public string configfile;
        public bool fullscreen = false;
        public string vmid;
        public string server;
        public string token;
        public string userId;
        public bool autostart;
        /// <summary>
        /// Fields with initialisers supply defaults that hold until other code assigns them.
        /// </summary>
        public string welcome = "欢迎使用云桌面！";
        public string footer = "Example Software Ltd.";
        public bool save_user = true;
        public bool enhance_mode = true;
        public string version = "1.3";
        public string backendtype = "hyperv";
        public int rdp_security_mode = 1;
        
        public string preferred_connection = "rdp";

        public string rdp_tool = "mstsc"; // 可选值: "mstsc" 或 "axrdp"

        public bool bar = true;

        public bool RedirectClipboard = true;
        public bool RedirectDrives = true;

        public static Vars Instance
        {
            get
            {
                // The first read creates the object, and later reads return that same object.
                if (_Instance == null)
                    _Instance = new Vars();
                return _Instance;
            }
            // Assignments to Instance are ignored; only the public _Instance field can replace the
            // object.
            set { }
        }
    }
}
