// Stand-in for WPF's System.Windows.SystemParameters, which Mono lacks: the primary screen's size,
// taken from Windows Forms' Screen (device-independent units are pixels here).
using System.Windows.Forms;

namespace System.Windows
{
    public static class SystemParameters
    {
        public static double PrimaryScreenWidth
        {
            get { return Screen.PrimaryScreen.Bounds.Width; }
        }

        public static double PrimaryScreenHeight
        {
            get { return Screen.PrimaryScreen.Bounds.Height; }
        }
    }
}
