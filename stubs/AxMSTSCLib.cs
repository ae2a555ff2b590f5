// Stand-in for AxMSTSCLib, the interop of Windows' RDP ActiveX control, which no registry serves
// and which needs Windows. It speaks no protocol: Connect() marks the control connected, and the
// control paints its connecting text with the user and server it was given.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AxMSTSCLib
{
    public delegate void IMsTscAxEvents_OnDisconnectedEventHandler(object sender, IMsTscAxEvents_OnDisconnectedEvent e);

    public class IMsTscAxEvents_OnDisconnectedEvent
    {
        public int discReason;

        public IMsTscAxEvents_OnDisconnectedEvent(int discReason)
        {
            this.discReason = discReason;
        }
    }

    public class AxMsRdpClient2NotSafeForScripting : Control, ISupportInitialize
    {
        public string Server { get; set; }
        public string UserName { get; set; }
        public string ConnectingText { get; set; }
        public int ColorDepth { get; set; }
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        public short Connected { get; private set; }

        public event IMsTscAxEvents_OnDisconnectedEventHandler OnDisconnected;

        // Mono keeps a docked control at its own size inside an auto-sized form: room for both lines.
        protected override Size DefaultSize => new Size(400, 100);

        public void BeginInit() { }

        public void EndInit() { }

        public void Connect()
        {
            Connected = 1;
            Invalidate();
        }

        public void UpdateSessionDisplaySettings(uint ulDesktopWidth, uint ulDesktopHeight, uint ulPhysicalWidth, uint ulPhysicalHeight, uint ulOrientation, uint ulDesktopScaleFactor, uint ulDeviceScaleFactor)
        {
            DesktopWidth = (int)ulDesktopWidth;
            DesktopHeight = (int)ulDesktopHeight;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Connected == 1)
                e.Graphics.DrawString(ConnectingText + "\n" + UserName + "@" + Server, Font, Brushes.Black, 10, 10);
        }
    }

    public class AxMsRdpClient6NotSafeForScripting : AxMsRdpClient2NotSafeForScripting { }

    public class AxMsRdpClient8NotSafeForScripting : AxMsRdpClient2NotSafeForScripting { }

    public class AxMsRdpClient9NotSafeForScripting : AxMsRdpClient2NotSafeForScripting { }

    public class AxMsRdpClient10NotSafeForScripting : AxMsRdpClient2NotSafeForScripting { }

    public class AxMsRdpClient11NotSafeForScripting : AxMsRdpClient2NotSafeForScripting { }
}
