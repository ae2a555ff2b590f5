/*
 * Shows the signed-in user's virtual machines from a REST server as cards and sends each card's
 * actions back to that server. The constructor reads settings from the Vars singleton and builds
 * the base URL. The Load event then fetches the list and builds one VmCard per machine, wiring the
 * card's events to this form's handlers. Each card action and the refresh button run between
 * ShowLoading and HideLoading, which lock the cards and header buttons and animate a text label. A
 * successful power action reloads the whole list, and closing the window by user action shows a
 * Login window again.
 */
#pragma warning disable CA1416

namespace norsanor.Froms {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Net.Http;
    using System.Windows.Forms;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Threading.Tasks;

    public class Vmlist : Form {
        /// <summary>
        /// Server address, always with a scheme, used as the prefix of every API call; it stays
        /// unset when the constructor bails out because no server is configured.
        /// </summary>
        private string baseUrl;
        /// <summary>
        /// Copied from Vars at construction and cleared after the first load that returns a single
        /// VM object, so later reloads such as those after a power action do not reconnect
        /// automatically.
        /// </summary>
        private bool _autostart;
        /// <summary>
        /// Cards currently in vmPanel; ShowLoading and HideLoading walk this list to toggle
        /// Enabled, and LoadVirtualMachines disposes and replaces its contents.
        /// </summary>
        private List<VmCard> vmCards = new List<VmCard>();
        private Label loadingAnimation;
        /// <summary>
        /// Created lazily by the first StartTextAnimation and reused after that.
        /// </summary>
        private System.Windows.Forms.Timer? animationTimer;
        /// <summary>
        /// Number of dots in the loading text, cycled from 1 to 3 by AnimationTimer_Tick.
        /// </summary>
        private int dotCount = 0;

        private System.ComponentModel.IContainer? components = null;
        private FlowLayoutPanel vmPanel;
        private Button fresh_button;
        private Button logout;
        private Button changeinfo;
        
        /// <summary>
        /// The fullscreen settings are applied before InitializeComponent, and the button
        /// positioning and loading label come after it because both read controls and ClientSize
        /// that InitializeComponent creates.
        /// </summary>
        public Vmlist() {
            if (Vars.Instance.fullscreen) {
                this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            }
            this._autostart = Vars.Instance.autostart;
            InitializeComponent();
            PositionLogoutButton();
            InitializeLoadingAnimation();
            
            string? server = Vars.Instance.server;
            if (!string.IsNullOrEmpty(server)) {
                if (!server.StartsWith("http://") && !server.StartsWith("https://")) {
                    server = "https://" + server;
                }
                this.baseUrl = server;
            } else {
                MessageBox.Show("服务器地址未设置，请先设置服务器地址", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Closing from the constructor returns early, so the FormClosing handler is never
                // attached and the double-buffering setup is skipped.
                this.Close();
                return;
            }

            // 添加窗体关闭事件处理
            this.FormClosing += Vmlist_FormClosing;
            
            // 启用双缓冲
            this.DoubleBuffered = true;
            // DoubleBuffered is protected on Control, so reflection sets it on vmPanel to reduce
            // flicker while cards are redrawn.
            typeof(Panel).InvokeMember("DoubleBuffered",
                System.Reflection.BindingFlags.SetProperty | System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic, null, vmPanel, new object[] { true });
        }

        private void CenterVmPanel() {
            // The panel fills the lower 70% of the client area with 50 px side margins; for an
            // 800x450 client it becomes 700x315 at (50, 135), leaving the top band for the
            // buttons.
            vmPanel.Height = (int)(this.ClientSize.Height * 0.7);  
            
            int panelX = 50;  
            int panelY = (int)(this.ClientSize.Height * 0.3); 
            vmPanel.Width = this.ClientSize.Width - 100;  
            
            vmPanel.Location = new Point(panelX, panelY);
        }

        /// <summary>
        /// The panel is sized only after the awaited load finishes, so its designer bounds are used
        /// while the first cards are added.
        /// </summary>
        private async void Vmlist_Load(object? sender, EventArgs e) {
            await LoadVirtualMachines();
            CenterVmPanel();
        }

        /// <summary>
        /// Rebuilds the card list from GET {baseUrl}/api/vm, whose JSON carries status and data,
        /// where data is either an array of VMs or a single VM object. All failures end in a
        /// message box and leave the panel empty.
        /// </summary>
        private async Task LoadVirtualMachines() {
            try {
                // SuspendLayout is paired with the ResumeLayout in the outer finally, so early
                // returns also resume layout.
                vmPanel.SuspendLayout();
                vmPanel.Controls.Clear();
                // Old cards are disposed as well as removed, since Controls.Clear only detaches
                // them.
                foreach (var oldCard in vmCards) oldCard.Dispose();
                vmCards.Clear();
                
                string vmRes = await HttpUtils.GetAsync($"{baseUrl}/api/vm", Vars.Instance.token);
                if (vmRes == null) {
                    MessageBox.Show("无法获取虚拟机列表", "错误", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                
                dynamic responseData = JsonConvert.DeserializeObject(vmRes);
                
                // In this branch data is expected to be an error string, and "vm not found" gets
                // its own message. A null responseData or a non-string data makes the access or
                // conversion throw, which the inner catch reports.
                if (responseData == null || responseData.data == null || responseData.status == "failed") {
                    try {
                        string errorData = responseData.data;
                        if (errorData == "vm not found") {
                            MessageBox.Show("未获取到虚拟机 ", "提示",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        MessageBox.Show("获取虚拟机列表失败" + errorData, "错误",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    } catch (Exception ex) {
                        MessageBox.Show($"获取虚拟机列表失败: {ex.Message}", "错误",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                
                // New cards wait in a temporary list and are attached only after any autostart
                // connection has finished, so the panel stays empty while it runs.
                List<VmCard> tempCards = new List<VmCard>();
                
                // 处理数据
                if (responseData.data is JArray) {
                    foreach (var item in responseData.data) {
                        VmCard card = CreateVmCard(item);
                        tempCards.Add(card);
                    }
                } else {
                    VmCard card = CreateVmCard(responseData.data);
                    tempCards.Add(card);
                    
                    // 自动启动逻辑
                    if (_autostart) {
                        try {
                            ShowLoading();
                            string uuid = responseData.data.uuid;
                            string status = responseData.data.status;
                            
                            if (Vars.Instance.preferred_connection == "console") {
                                await ConnectViaConsole(uuid, status);
                            } else {
                                await ConnectViaRdp(uuid, status);
                            }
                        } catch (Exception ex) {
                            MessageBox.Show($"连接虚拟机失败: {ex.Message}", "错误", 
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        } finally {
                            HideLoading();
                        }
                    }
                    _autostart = false;
                }
                
                foreach (var card in tempCards) {
                    vmPanel.Controls.Add(card);
                    vmCards.Add(card);
                }
            } catch (Exception ex) {
                MessageBox.Show($"加载虚拟机数据时出错: {ex.Message}", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                vmPanel.ResumeLayout();
            }
        }

        /// <summary>
        /// Reads uuid, name and status through dynamic binding, so a field missing from the JSON
        /// reaches SetVmInfo as null. Each card gets all six action handlers attached.
        /// </summary>
        private VmCard CreateVmCard(dynamic vmData) {
            string uuid = vmData.uuid;
            string name = vmData.name;
            string status = vmData.status;
            
            VmCard card = new VmCard();
            card.SetVmInfo(name, uuid, status);
            
            card.OnConnect += Card_OnConnectAsync;
            card.OnConsoleConnect += Card_OnConsoleConnect;
            card.OnDirectRdpConnect += Card_OnDirectRdpConnectAsync;
            card.OnPowerOn += Card_OnPowerOn;
            card.OnPowerOff += Card_OnPowerOff;
            card.OnRestart += Card_OnRestart;
            
            return card;
        }

        /// <summary>
        /// Backends other than "hyperv" always connect by RDP; only hyperv honours the console
        /// preference.
        /// </summary>
        private async void Card_OnConnectAsync(object? sender, string vmUuid) {
            try {
                ShowLoading();
                
                VmCard? card = sender as VmCard;
                if (card == null) {
                    MessageBox.Show("无法获取虚拟机信息", "错误", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                
                // The status is the one cached when the list was last loaded, not a fresh query.
                string vmStatus = card._vmStatus;

                string? backendType = Vars.Instance.backendtype;

                if(backendType != "hyperv"){
                    await ConnectViaRdp(vmUuid, vmStatus);
                    return;
                }
                
                // 从Vars获取首选连接方式
                if (Vars.Instance.preferred_connection == "console") {
                    await ConnectViaConsole(vmUuid, vmStatus);
                } else {
                    await ConnectViaRdp(vmUuid, vmStatus);
                }
            } catch (Exception ex) {
                MessageBox.Show($"连接虚拟机失败: {ex.Message}", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                HideLoading();
            }
        }

        /// <summary>
        /// Requires the cached status "running", then asks /api/vm/{uuid}/network and connects to
        /// the first address in data.ipv4 using the stored Username and Password.
        /// </summary>
        private async Task ConnectViaRdp(string? vmUuid, string vmStatus) {
            if (vmStatus != "running") {
                MessageBox.Show("虚拟机未启动，无法连接" + vmStatus, "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            string netRes = await HttpUtils.GetAsync($"{baseUrl}/api/vm/{vmUuid}/network", Vars.Instance.token);
            if (netRes == null) {
                MessageBox.Show("获取虚拟机网络信息失败" + netRes, "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            dynamic netData = JsonConvert.DeserializeObject(netRes);
            string? ipAddress = netData.data.ipv4[0];
            
            if (ipAddress == null) {
                MessageBox.Show("未获取到虚拟机的ip地址" + netData.ToString(), "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            
            // A version value at or below 62 overwrites the shared rdp_tool setting with mstsc, so
            // the change also holds for later connections.
            var windowsVersion = new Config().GetRealWindowsVersion();
            if(windowsVersion <= 62){
                Vars.Instance.rdp_tool = "mstsc";
            }

            string? rdpUsername = Vars.Instance.Username;
            string? rdpPassword = Vars.Instance.Password;

            // "mstsc" uses RdpClient and "axrdp" opens the in-process Rdp form; any other rdp_tool
            // value opens nothing.
            if(Vars.Instance.rdp_tool == "mstsc"){
                RdpClient rdpClient = new RdpClient();
                rdpClient.CreateRdp(false, vmUuid, ipAddress, rdpUsername, rdpPassword);
            }else if(Vars.Instance.rdp_tool == "axrdp"){
                // 使用AxRdp
                try {
                    // 创建AxRdp窗体
                    Rdp rdpForm = new Rdp(false, vmUuid, ipAddress, rdpUsername, rdpPassword);
                    // If creating or showing the Rdp form throws, the catch below warns and
                    // retries the same connection through RdpClient.
                    rdpForm.Show();
                } catch (Exception ex) {
                    // 如果AxRdp初始化失败，回退到RdpClient
                    MessageBox.Show($"使用内置RDP控件失败: {ex.Message}\n将尝试使用系统RDP客户端连接", "警告", 
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    
                    // 备用方案：使用mstsc
                    RdpClient rdpClient = new RdpClient();
                    rdpClient.CreateRdp(false, vmUuid, ipAddress, rdpUsername, rdpPassword);
                }
            }
        }

        /// <summary>
        /// Requires the cached status "running", then takes the login name and password from
        /// /api/vm/{uuid}/vnc. The host is the API server's own domain or IP, not the VM's, and
        /// CreateRdp gets true as its first argument where the RDP path passes false.
        /// </summary>
        private async Task ConnectViaConsole(string vmUuid, string vmStatus) {
            if (vmStatus != "running") {
                MessageBox.Show("虚拟机未启动，无法连接" + vmStatus, "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            string vncRes = await HttpUtils.GetAsync($"{baseUrl}/api/vm/{vmUuid}/vnc", Vars.Instance.token);
            if (vncRes == null) {
                MessageBox.Show("获取虚拟机控制台信息失败" + vncRes, "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            dynamic vncData = JsonConvert.DeserializeObject(vncRes);
            string? ipAddress = HttpUtils.ExtractDomainOrIp(this.baseUrl);
            string? username = vncData.data.username;
            string? password = vncData.data.password;
            RdpClient rdpClient = new RdpClient();
            rdpClient.CreateRdp(true, vmUuid, ipAddress, username, password);
        }

        private async void Card_OnConsoleConnect(object? sender, string vmUuid) {
            try {
                ShowLoading();
                
                VmCard? card = sender as VmCard;
                if (card == null) {
                    MessageBox.Show("无法获取虚拟机信息", "错误", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                
                string vmStatus = card._vmStatus;
                await ConnectViaConsole(vmUuid, vmStatus);
            } catch (Exception ex) {
                MessageBox.Show($"连接虚拟机失败: {ex.Message}", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                HideLoading();
            }
        }

        /// <summary>
        /// The power handlers need no catch of their own because ManagePower reports its own
        /// errors.
        /// </summary>
        private async void Card_OnPowerOn(object? sender, string vmUuid) {
            try {
                ShowLoading();
                await ManagePower(vmUuid, "start");
            } finally {
                HideLoading();
            }
        }

        private async void Card_OnPowerOff(object? sender, string vmUuid) {
            try {
                ShowLoading();
                await ManagePower(vmUuid, "stop");
            } finally {
                HideLoading();
            }
        }

        private async void Card_OnRestart(object? sender, string vmUuid) {
            try {
                ShowLoading();
                await ManagePower(vmUuid, "restart");
            } finally {
                HideLoading();
            }
        }

        /// <summary>
        /// POSTs an empty form to /api/vm/{uuid}/power/{action} with action start, stop or restart.
        /// Only status "success" triggers a full reload, which rebuilds every card with fresh
        /// status; any other status shows the server's message.
        /// </summary>
        private async Task ManagePower(string? vmUuid, string action) {
            try {
                string powerUrl = $"{baseUrl}/api/vm/{vmUuid}/power/{action}";
                
                var formData = new Dictionary<string, string>();
                
                string powerResponse = await HttpUtils.PostFormAsync(powerUrl, formData, Vars.Instance.token);
                
                if (powerResponse == null) {
                    MessageBox.Show("虚拟机电源操作失败", "错误", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                
                dynamic powerData = JsonConvert.DeserializeObject(powerResponse);
                
                if (powerData.status == "success") {
                    await LoadVirtualMachines();
                } else {
                    MessageBox.Show($"虚拟机电源操作失败: {powerData.message}", "错误", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            } catch (Exception ex) {
                MessageBox.Show($"虚拟机电源操作失败: {ex.Message}", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void Vmlist_Resize(object? sender, EventArgs e) {
            CenterVmPanel();
            PositionLogoutButton();
        }

        private void PositionLogoutButton() {
            // All three offsets use logout.Width, spacing the buttons 100 px apart; at width 800
            // with a 75 px button the x positions are 675, 575 and 475 at y 50.
            logout.Location = new Point(this.ClientSize.Width - logout.Width - 50, 50);
            changeinfo.Location = new Point(this.ClientSize.Width - logout.Width - 150, 50);
            fresh_button.Location = new Point(this.ClientSize.Width - logout.Width - 250, 50);
        }

        /// <summary>
        /// An existing Login form, possibly hidden, is shown again before this window closes; a new
        /// one is created only when none is open.
        /// </summary>
        private void logout_Click(object? sender, EventArgs e) {
            foreach (Form form in Application.OpenForms) {
                if (form is Login) {
                    form.Show();
                    this.Close();
                    return;
                }
            }
            Login login = new Login();
            login.Show();
            this.Close();
        }
        
        private async void fresh_button_ClickAsync(object? sender, EventArgs e) {
            try {
                ShowLoading();
                
                await LoadVirtualMachines();
            } finally {
                HideLoading();
            }
        }

        private void Vmlist_FormClosing(object? sender, FormClosingEventArgs e) {
            // Only user-initiated closes bring the login window back, reusing an open Login form
            // in the same way as logout_Click.
            if (e.CloseReason == CloseReason.UserClosing) {
                // 检查是否已经有登录窗口打开
                foreach (Form form in Application.OpenForms) {
                    if (form is Login) {
                        form.Show();
                        return;
                    }
                }
                // 如果没有登录窗口，创建一个新的
                Login login = new Login();
                login.Show();
            }
        }

        /// <summary>
        /// Always uses RDP, ignoring both the connection preference and the backend type.
        /// </summary>
        private async void Card_OnDirectRdpConnectAsync(object? sender, string vmUuid) {
            try {
                ShowLoading(); // 显示加载动画
                
                VmCard? card = sender as VmCard;
                if (card == null) {
                    MessageBox.Show("无法获取虚拟机信息", "错误", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                
                string vmStatus = card._vmStatus;
                await ConnectViaRdp(vmUuid, vmStatus);
            } catch (Exception ex) {
                MessageBox.Show($"连接虚拟机失败: {ex.Message}", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            } finally {
                HideLoading(); // 隐藏加载动画
            }
        }

        // 初始化加载动画
        private void InitializeLoadingAnimation() {
            // A transparent, initially hidden label centred in the client area that ShowLoading
            // moves, shows and animates.
            loadingAnimation = new Label() {
                Size = new Size(100, 50),
                BackColor = Color.Transparent,
                Text = "loading...",
                Font = new Font("Arial", 14, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = Color.White,
                BorderStyle = BorderStyle.None
            };
            
            loadingAnimation.Location = new Point(
                (this.ClientSize.Width - loadingAnimation.Width) / 2,
                (this.ClientSize.Height - loadingAnimation.Height) / 2
            );
            
            loadingAnimation.Visible = false;
            
            this.Controls.Add(loadingAnimation);
            loadingAnimation.BringToFront();
        }
        
        // 显示加载动画
        private void ShowLoading() {
            // A call while the label is already visible does nothing. There is no nesting count,
            // so the first HideLoading ends the overlay even if an outer operation is still
            // running.
            if (!loadingAnimation.Visible) {
                loadingAnimation.Location = new Point(
                    (this.ClientSize.Width - loadingAnimation.Width) / 2,
                    (this.ClientSize.Height - loadingAnimation.Height) / 2
                );
                
                foreach (var card in vmCards) {
                    card.Enabled = false;
                }
                
                loadingAnimation.Visible = true;
                loadingAnimation.BringToFront();
                
                // changeinfo is left enabled while loading.
                fresh_button.Enabled = false;
                logout.Enabled = false;
                
                StartTextAnimation();
            }
        }
        
        // 隐藏加载动画
        private void HideLoading() {
            StopTextAnimation();
            
            loadingAnimation.Visible = false;
            
            foreach (var card in vmCards) {
                card.Enabled = true;
            }

            fresh_button.Enabled = true;
            logout.Enabled = true;
        }
        
        private void StartTextAnimation() {
            if (animationTimer == null) {
                animationTimer = new System.Windows.Forms.Timer();
                // Ticks every 500 ms on the UI thread, so the tick handler can touch the label
                // directly.
                animationTimer.Interval = 500;
                animationTimer.Tick += AnimationTimer_Tick;
            }
            
            // Resetting to 0 makes the first tick show one dot after the initial three-dot text.
            dotCount = 0;
            loadingAnimation.Text = "loading...";
            animationTimer.Start();
        }
        
        private void StopTextAnimation() {
            if (animationTimer != null) {
                animationTimer.Stop();
            }
        }
        
        private void AnimationTimer_Tick(object? sender, EventArgs e) {
            // 更新点数量 (1-3)
            dotCount = (dotCount % 3) + 1;
            
            // dotCount cycles 0→1, 1→2, 2→3, 3→1, producing "loading.", "loading..", "loading...".
            loadingAnimation.Text = "loading" + new string('.', dotCount);
        }

        private void changeinfo_Click(object? sender, EventArgs e) {
            // The dialog is opened only when a user id from login is stored, and it is modal, so
            // this window waits until it closes.
            if (string.IsNullOrEmpty(Vars.Instance.userId)) {
                MessageBox.Show("无法获取用户信息，请重新登录", "错误", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ChangeUserInfoForm changeUserInfoForm = new ChangeUserInfoForm();
            changeUserInfoForm.ShowDialog();
        }

        protected override void Dispose(bool disposing) {
            // Only the designer container is disposed here; child controls, cards included, are
            // disposed by base.Dispose.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style layout whose positions and sizes are later replaced by
        /// PositionLogoutButton and CenterVmPanel. It also attaches the Load and Resize handlers
        /// that drive loading and relayout.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Vmlist));
            this.vmPanel = new FlowLayoutPanel();
            this.fresh_button = new Button();
            this.logout = new Button();
            this.changeinfo = new Button();
            this.SuspendLayout();
            // 
            // vmPanel
            // 
            this.vmPanel.AutoScroll = true;
            this.vmPanel.BackColor = Color.Transparent;
            this.vmPanel.Location = new Point(31, 112);
            this.vmPanel.Name = "vmPanel";
            this.vmPanel.Size = new Size(738, 177);
            this.vmPanel.TabIndex = 0;
            // 
            // fresh_button
            // 
            this.fresh_button.Location = new Point(506, 12);
            this.fresh_button.Name = "fresh_button";
            this.fresh_button.Size = new Size(75, 23);
            this.fresh_button.TabIndex = 0;
            this.fresh_button.Text = "刷新";
            this.fresh_button.UseVisualStyleBackColor = true;
            this.fresh_button.Click += new EventHandler(this.fresh_button_ClickAsync);
            // 
            // logout
            // 
            this.logout.Location = new Point(694, 12);
            this.logout.Name = "logout";
            this.logout.Size = new Size(75, 23);
            this.logout.TabIndex = 1;
            this.logout.Text = "注销";
            this.logout.UseVisualStyleBackColor = true;
            this.logout.Click += new EventHandler(this.logout_Click);
            // 
            // changeinfo
            // 
            this.changeinfo.Location = new Point(601, 12);
            this.changeinfo.Name = "changeinfo";
            this.changeinfo.Size = new Size(75, 23);
            this.changeinfo.TabIndex = 2;
            this.changeinfo.Text = "修改密码";
            this.changeinfo.UseVisualStyleBackColor = true;
            this.changeinfo.Click += new EventHandler(this.changeinfo_Click);
            // 
            // Vmlist
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = global::norsanor.Properties.Resources.background;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(this.changeinfo);
            this.Controls.Add(this.fresh_button);
            this.Controls.Add(this.logout);
            this.Controls.Add(this.vmPanel);
            this.DoubleBuffered = true;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "Vmlist";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "虚拟机列表";
            this.Load += new EventHandler(this.Vmlist_Load);
            this.Resize += new EventHandler(this.Vmlist_Resize);
            this.ResumeLayout(false);
        }
    }
}
