using System;
using System.Windows.Forms;
using norsanor.Froms;

namespace norsanor
{
    internal static class Program
    {
        /// <summary>
        /// Loads the ini file, then runs the login window; the VM list is opened from there.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Config.Load_config();
            Application.Run(new Login());
        }
    }
}
