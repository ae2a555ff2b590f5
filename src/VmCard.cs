/*
 * A white card control with rounded corners that shows one virtual machine's name, shortened UUID
 * and status, with a connect button, a power drop-down and a right-click menu. Each button and
 * menu item raises a public event carrying the UUID last given to SetVmInfo, so clicks made before
 * that call pass null. The right-click menu has a console-connection item only while the backend
 * type is "hyperv". UpdateConnectButton checks this again on every SetVmInfo call and adds or
 * removes that item. OnPaint clips the control to its rounded outline and draws a grey border.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using norsanor.Froms;

namespace norsanor
{
    public class VmCard : UserControl
    {
        private string _vmName;
        private string _vmUuid;
        public string _vmStatus;

        private Label lblName;
        private Label lblUuid;
        /// <summary>
        /// Shows the full UUID when it is too long to display. It is disposed through the card's
        /// Disposed handler because it is not in the Controls collection.
        /// </summary>
        private ToolTip tipUuid;
        private Label lblStatus;
        private Panel pnlDivider;
        private Button btnConnect;
        private Button btnPower;
        private ContextMenuStrip mnuPower;
        private PictureBox pbIcon;

        public event EventHandler<string> OnConnect;
        public event EventHandler<string> OnConsoleConnect;
        public event EventHandler<string> OnPowerOn;
        public event EventHandler<string> OnPowerOff;
        public event EventHandler<string> OnRestart;
        public event EventHandler<string> OnDirectRdpConnect;

        public VmCard()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Size = new Size(287, 229);
            this.BackColor = ColorTranslator.FromHtml("#FFFFFF");

            pbIcon = new PictureBox();
            pbIcon.Size = new Size(88, 70);
            pbIcon.Location = new Point(40, 52);
            pbIcon.Image = Properties.Resources.windows;
            pbIcon.SizeMode = PictureBoxSizeMode.Zoom;
            this.Controls.Add(pbIcon);

            lblName = new Label();
            lblName.AutoSize = false;
            lblName.Size = new Size(149, 25);
            lblName.Location = new Point(138, 52);
            lblName.Font = new Font("微软雅黑", 12, FontStyle.Bold);
            lblName.Text = "虚拟机名称";
            this.Controls.Add(lblName);

            lblUuid = new Label();
            lblUuid.AutoSize = false;
            lblUuid.Size = new Size(180, 25);
            lblUuid.Location = new Point(138, 82);
            lblUuid.Font = new Font("微软雅黑", 8);
            lblUuid.ForeColor = Color.Gray;
            lblUuid.Text = "UUID: ";
            this.Controls.Add(lblUuid);
            tipUuid = new ToolTip();
            this.Disposed += (s, e) => tipUuid.Dispose();

            lblStatus = new Label();
            lblStatus.AutoSize = false;
            lblStatus.Size = new Size(149, 20);
            lblStatus.Location = new Point(138, 107);
            lblStatus.Font = new Font("微软雅黑", 9);
            lblStatus.Text = "状态: ";
            this.Controls.Add(lblStatus);

            pnlDivider = new Panel();
            pnlDivider.Size = new Size(301, 1);
            pnlDivider.Location = new Point(0, 162);
            pnlDivider.BackColor = ColorTranslator.FromHtml("#DCDCDC");
            this.Controls.Add(pnlDivider);

            btnConnect = new Button();
            btnConnect.Size = new Size(120, 30);
            btnConnect.Location = new Point(10, 180);
            btnConnect.Text = "RDP连接";
            btnConnect.FlatStyle = FlatStyle.Flat;
            btnConnect.FlatAppearance.BorderColor = ColorTranslator.FromHtml("#DCDCDC");
            btnConnect.BackColor = Color.White;
            btnConnect.Click += BtnConnect_Click;
            this.Controls.Add(btnConnect);

            btnPower = new Button();
            btnPower.Size = new Size(120, 30);
            btnPower.Location = new Point(150, 180);
            btnPower.Text = "电源管理";
            btnPower.FlatStyle = FlatStyle.Flat;
            btnPower.FlatAppearance.BorderColor = ColorTranslator.FromHtml("#DCDCDC");
            btnPower.BackColor = Color.White;
            this.Controls.Add(btnPower);

            mnuPower = new ContextMenuStrip();
            mnuPower.Items.Add("开机", null, OnPowerOnClick);
            mnuPower.Items.Add("关机", null, OnPowerOffClick);
            mnuPower.Items.Add("重启", null, OnRestartClick);

            btnPower.Click += (s, e) =>
            {
                mnuPower.Show(btnPower, new Point(0, btnPower.Height));
            };

            this.ContextMenuStrip = new ContextMenuStrip();
            this.ContextMenuStrip.Items.Add("RDP连接", null, OnDirectRdpConnectClick);
            if (Vars.Instance.backendtype == "hyperv")
            {
                this.ContextMenuStrip.Items.Add("控制台连接", null, OnConsoleConnectClick);
            }
            this.ContextMenuStrip.Items.Add("-");
            this.ContextMenuStrip.Items.Add("开机", null, OnPowerOnClick);
            this.ContextMenuStrip.Items.Add("关机", null, OnPowerOffClick);
            this.ContextMenuStrip.Items.Add("重启", null, OnRestartClick);
        }

        /// <summary>
        /// The main button raises OnConnect, while the right-click "RDP连接" item raises the separate
        /// OnDirectRdpConnect event.
        /// </summary>
        private void BtnConnect_Click(object sender, EventArgs e)
        {
            OnConnect?.Invoke(this, _vmUuid);
        }

        private void OnDirectRdpConnectClick(object sender, EventArgs e)
        {
            OnDirectRdpConnect?.Invoke(this, _vmUuid);
        }

        private void OnConsoleConnectClick(object sender, EventArgs e)
        {
            OnConsoleConnect?.Invoke(this, _vmUuid);
        }

        private void OnPowerOnClick(object sender, EventArgs e)
        {
            OnPowerOn?.Invoke(this, _vmUuid);
        }

        private void OnPowerOffClick(object sender, EventArgs e)
        {
            OnPowerOff?.Invoke(this, _vmUuid);
        }

        private void OnRestartClick(object sender, EventArgs e)
        {
            OnRestart?.Invoke(this, _vmUuid);
        }

        public void SetVmInfo(string name, string uuid, string status)
        {
            _vmName = name;
            _vmUuid = uuid;
            _vmStatus = status;

            lblName.Text = name;
            // A UUID longer than 10 characters is shortened to its first 8 and last 4 characters.
            // For example, a 36-character UUID shows as "12345678...abcd", with the full value in
            // the tooltip. The length check keeps both Substring calls in range.
            if (uuid != null && uuid.Length > 10)
            {
                string shortUuid = uuid.Substring(0, 8) + "..." + uuid.Substring(uuid.Length - 4);
                lblUuid.Text = "UUID: " + shortUuid;
                tipUuid.SetToolTip(lblUuid, uuid);
            }
            else
            {
                lblUuid.Text = "UUID: " + uuid;
            }

            // Status values are compared exactly and case-sensitively. Any other value, including
            // null, is shown as given in grey.
            if (status == "running")
            {
                lblStatus.Text = "状态: 运行中";
                lblStatus.ForeColor = Color.Green;
            }
            else if (status == "stopped" || status == "off")
            {
                lblStatus.Text = "状态: 已关机";
                lblStatus.ForeColor = Color.Red;
            }
            else
            {
                lblStatus.Text = "状态: " + status;
                lblStatus.ForeColor = Color.Gray;
            }

            UpdateConnectButton();
        }

        private void UpdateConnectButton()
        {
            if (Vars.Instance.backendtype == "hyperv")
            {
                btnConnect.Text = "RDP连接";

                bool hasConsole = false;
                // The item is found by its text, so repeated SetVmInfo calls never insert a second
                // console item.
                foreach (ToolStripItem item in this.ContextMenuStrip.Items)
                {
                    if (item.Text == "控制台连接")
                    {
                        hasConsole = true;
                        break;
                    }
                }

                if (!hasConsole)
                {
                    // The console item goes right after the RDP item. If no RDP item is found,
                    // rdpIndex stays 0 and the item is placed at the top.
                    int rdpIndex = 0;
                    for (int i = 0; i < this.ContextMenuStrip.Items.Count; i++)
                    {
                        if (this.ContextMenuStrip.Items[i].Text == "RDP连接")
                        {
                            rdpIndex = i + 1;
                            break;
                        }
                    }
                    this.ContextMenuStrip.Items.Insert(rdpIndex, new ToolStripMenuItem("控制台连接", null, OnConsoleConnectClick));
                }
            }
            else
            {
                btnConnect.Text = "连接";
                // Walks backwards and removes only the last matching item, so removal does not
                // shift indices that are still to be visited.
                for (int i = this.ContextMenuStrip.Items.Count - 1; i >= 0; i--)
                {
                    if (this.ContextMenuStrip.Items[i].Text == "控制台连接")
                    {
                        this.ContextMenuStrip.Items.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int radius = 10;
            // Width-1 and Height-1 keep the 1-pixel border inside the control's drawable area.
            Rectangle rect = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
            using System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            path.AddArc(rect.X, rect.Y, radius * 2, radius * 2, 180, 90);
            path.AddArc(rect.Width - radius * 2, rect.Y, radius * 2, radius * 2, 270, 90);
            path.AddArc(rect.Width - radius * 2, rect.Height - radius * 2, radius * 2, radius * 2, 0, 90);
            path.AddArc(rect.X, rect.Height - radius * 2, radius * 2, radius * 2, 90, 90);
            path.CloseAllFigures();
            // The Region is rebuilt on every paint. Pixels outside the rounded path are neither
            // drawn nor hit-tested.
            this.Region = new Region(path);

            using (Pen pen = new Pen(ColorTranslator.FromHtml("#DCDCDC"), 1))
            {
                e.Graphics.DrawPath(pen, path);
            }
        }
    }
}
