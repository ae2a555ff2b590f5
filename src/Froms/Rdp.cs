/*
 * Hosts a Remote Desktop ActiveX control in a Windows Forms window and connects it to the address
 * given to the constructor, using the supplied user name and password. The constructor stores the
 * connection details and sizes the window from the shared Vars.Instance.fullscreen flag: maximized
 * and borderless, or three quarters of the primary screen. On Load, CreateRdpControl picks a
 * control class from the Windows version reported by Config and docks it into the form.
 * ConfigureRdpConnection then sets the server, the credentials and optional settings before
 * calling Connect. Resize pushes the new client size to a live session, and any disconnect closes
 * the form.
 */
using System;
using System.Windows.Forms;
using AxMSTSCLib;

namespace norsanor.Froms
{
    /// <summary>
    /// Connection details passed to the constructor are used only when the Load event runs, not
    /// while the form is being constructed.
    /// </summary>
    public class Rdp : Form
    {
        private bool _hyperv;
        private string _vmid;
        /// <summary>
        /// _vmip becomes the control's Server and _username its UserName. _password is handed over
        /// only through AdvancedSettings2, and only when it is not null.
        /// </summary>
        private string _username;
        private string _password;
        private string _vmip;

        // 使用object类型存储RDP控件，避免具体类型转换问题
        private object _rdpControl;

        /// <summary>
        /// Dispose releases this container only when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// InitializeComponent runs after the fields are set and before the window is sized, so the
        /// sizes chosen below replace the 800x450 client size it assigns.
        /// </summary>
        public Rdp(bool hyperv,string vmid,string vmip, string username, string pass)
        {
            _hyperv = hyperv;
            _vmid = vmid;
            _vmip = vmip;
            _username = username;
            _password = pass;
            InitializeComponent();

            if (Vars.Instance.fullscreen)
            {
                this.WindowState = FormWindowState.Maximized;
                this.FormBorderStyle = FormBorderStyle.None;
            }
            else
            {
                // WPF SystemParameters reports device-independent units and the cast truncates. On
                // a 1920x1080 primary screen at 100% scaling, this gives 1440x810.
                int ScreenH = (int)(System.Windows.SystemParameters.PrimaryScreenHeight * 0.75);
                int ScreenW = (int)(System.Windows.SystemParameters.PrimaryScreenWidth * 0.75);
                Console.WriteLine("窗口大小: " + ScreenW + "x" + ScreenH);

                this.Width = ScreenW;
                this.Height = ScreenH;
            }
        }

        /// <summary>
        /// Divides the primary screen's pixel width from Windows Forms by its device-independent
        /// width from WPF, then scales by 100. A 2880-pixel screen reported as 1920 units yields
        /// 150, and the integer cast drops any fraction.
        /// </summary>
        public static int GetWindowsScaling()
        {
            return (int)(100 * Screen.PrimaryScreen.Bounds.Width / System.Windows.SystemParameters.PrimaryScreenWidth);
        }

        /// <summary>
        /// Errors from CreateRdpControl end in a message box and close the form, so a failed setup
        /// does not leave an empty window open. ConfigureRdpConnection reports and handles its own
        /// errors.
        /// </summary>
        private void Rdp_Load(object sender, EventArgs e)
        {
            try
            {
                // 创建和配置RDP控件
                CreateRdpControl();

                // 确保控件正确实例化后再配置
                if (_rdpControl != null)
                {
                    ConfigureRdpConnection();
                }
                else
                {
                    // Thrown inside the try, so the catch below shows this text and closes the
                    // form.
                    throw new Exception("无法创建RDP控件，请尝试使用系统远程桌面连接");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"初始化RDP连接失败: {ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
        }

        /// <summary>
        /// 根据Windows版本创建合适的RDP控件
        /// </summary>
        private void CreateRdpControl()
        {
            // The thresholds below compare against this integer. For example, 61 picks the
            // version-6 class, 63 tries version 9 before 8, 64 to 99 also try version 9, 100 tries
            // version 10, and every value above 100 tries version 11.
            int winver = new Config().GetRealWindowsVersion();

            // If constructing the preferred class throws, the nested try blocks fall back one
            // class lower. Anything that still fails, including the shared setup after the
            // branches, goes to the outer catch, which tries the version-2 class.
            try
            {
                // 根据Windows版本选择RDP控件
                if (winver <= 60)  // Windows 6.0/小于等于60
                {
                    _rdpControl = new AxMSTSCLib.AxMsRdpClient6NotSafeForScripting();
                    Config.Consolelog("使用RDP控件版本4");
                }
                else if (winver <= 61)  // Windows 7/小于等于61
                {
                    _rdpControl = new AxMSTSCLib.AxMsRdpClient6NotSafeForScripting();
                    Config.Consolelog("使用RDP控件版本5");
                }
                else if (winver <= 62)  // Windows 8/小于等于62
                {
                    _rdpControl = new AxMSTSCLib.AxMsRdpClient8NotSafeForScripting();
                    Config.Consolelog("使用RDP控件版本7");
                }
                else if (winver <= 63)  // Windows 8.1/小于等于63
                {
                    try
                    {
                        _rdpControl = new AxMSTSCLib.AxMsRdpClient9NotSafeForScripting();
                        Config.Consolelog("使用RDP控件版本9");
                    }
                    catch
                    {
                        _rdpControl = new AxMSTSCLib.AxMsRdpClient8NotSafeForScripting();
                        Config.Consolelog("使用RDP控件版本8");
                    }
                }
                else if (winver <= 99)  // 小于等于99版本号
                {
                    try
                    {
                        _rdpControl = new AxMSTSCLib.AxMsRdpClient9NotSafeForScripting();
                        Config.Consolelog("使用RDP控件版本9");
                    }
                    catch
                    {
                        _rdpControl = new AxMSTSCLib.AxMsRdpClient8NotSafeForScripting();
                        Config.Consolelog("使用RDP控件版本8");
                    }

                }
                else if (winver <= 100)  // Windows 10/小于等于100
                {
                    try
                    {
                        _rdpControl = new AxMSTSCLib.AxMsRdpClient10NotSafeForScripting();
                        Config.Consolelog("使用RDP控件版本9");
                    }
                    catch
                    {
                        _rdpControl = new AxMSTSCLib.AxMsRdpClient9NotSafeForScripting();
                        Config.Consolelog("使用RDP控件版本8");
                    }
                }
                else if (winver >= 101)  // Windows 11/大于等于101
                {
                    try
                    {
                        _rdpControl = new AxMSTSCLib.AxMsRdpClient11NotSafeForScripting();
                        Config.Consolelog("使用RDP控件版本11");
                    }
                    catch
                    {
                        _rdpControl = new AxMSTSCLib.AxMsRdpClient10NotSafeForScripting();
                        Config.Consolelog("使用RDP控件版本10");
                    }
                }

                // 共通属性设置
                ((System.ComponentModel.ISupportInitialize)_rdpControl).BeginInit();
                ((dynamic)_rdpControl).Dock = System.Windows.Forms.DockStyle.Fill;
                ((dynamic)_rdpControl).Enabled = true;
                ((dynamic)_rdpControl).Name = "rdpConnection";

                // 添加连接断开事件处理
                ((dynamic)_rdpControl).OnDisconnected +=
                    new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(rdpConnection_OnDisconnected);

                // The OnDisconnected handler is attached before the control joins the form, and
                // the add happens between BeginInit and EndInit.
                this.Controls.Add((Control)_rdpControl);
                ((System.ComponentModel.ISupportInitialize)_rdpControl).EndInit();
            }
            catch (Exception ex)
            {
                // 如果上述方法都失败，尝试最基本的RDP控件
                try
                {
                    // Last resort, reached after any failure above. Here Dock, Enabled and Name
                    // are set through Control casts instead of dynamic calls.
                    _rdpControl = new AxMSTSCLib.AxMsRdpClient2NotSafeForScripting();
                    ((System.ComponentModel.ISupportInitialize)_rdpControl).BeginInit();
                    ((Control)_rdpControl).Dock = System.Windows.Forms.DockStyle.Fill;
                    ((Control)_rdpControl).Enabled = true;
                    ((Control)_rdpControl).Name = "rdpConnection";

                    // 添加连接断开事件处理
                    ((dynamic)_rdpControl).OnDisconnected +=
                        new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(rdpConnection_OnDisconnected);

                    this.Controls.Add((Control)_rdpControl);
                    ((System.ComponentModel.ISupportInitialize)_rdpControl).EndInit();
                }
                catch
                {
                    // Carries the message of the first failure, not the fallback's. Rdp_Load
                    // catches it and shows it to the user.
                    throw new Exception($"无法创建RDP控件: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// 配置RDP连接参数
        /// </summary>
        private void ConfigureRdpConnection()
        {
            // Each optional setting sits in its own empty catch, so a property that a control
            // class lacks is skipped and the rest still apply. Only the null check, the Server,
            // UserName and ConnectingText assignments, and Connect can abort the connection,
            // through the catch at the end of this method.
            try
            {
                if (_rdpControl == null)
                {
                    throw new Exception("RDP控件未正确初始化");
                }

                // 获取高级设置对象(可能在不同版本的控件中有不同名称)
                object advancedSettings = null;
                // Each of these stays null when its property read throws, and every block below
                // checks for null before using one. A missing interface therefore only skips its
                // own settings.
                object advancedSettings2 = null;
                object advancedSettings3 = null;
                object advancedSettings5 = null;
                object advancedSettings6 = null;
                object advancedSettings7 = null;
                object advancedSettings8 = null;
                object advancedSettings9 = null;
                object advancedSettings10 = null;

                // 尝试获取各种高级设置对象
                try { advancedSettings = ((dynamic)_rdpControl).AdvancedSettings; } catch { }
                try { advancedSettings2 = ((dynamic)_rdpControl).AdvancedSettings2; } catch { }
                try { advancedSettings3 = ((dynamic)_rdpControl).AdvancedSettings3; } catch { }
                try { advancedSettings5 = ((dynamic)_rdpControl).AdvancedSettings5; } catch { }
                try { advancedSettings6 = ((dynamic)_rdpControl).AdvancedSettings6; } catch { }
                try { advancedSettings7 = ((dynamic)_rdpControl).AdvancedSettings7; } catch { }
                try { advancedSettings8 = ((dynamic)_rdpControl).AdvancedSettings8; } catch { }
                // GetOcx returns the underlying ActiveX object. NegotiateSecurityLayer and
                // DisableConnectionBar are later set on it through dynamic calls.
                try { advancedSettings9 = ((dynamic)_rdpControl).GetOcx(); } catch { }
                try { advancedSettings10 = ((dynamic)_rdpControl).GetOcx(); } catch { }

                // 设置服务器和用户信息
                ((dynamic)_rdpControl).Server = _vmip;
                ((dynamic)_rdpControl).UserName = _username;
                ((dynamic)_rdpControl).ConnectingText = "正在连接，请稍等...";

                // 设置颜色深度
                try { ((dynamic)_rdpControl).ColorDepth = 32; }
                catch { try { ((dynamic)_rdpControl).ColorDepth = 24; } catch { } }

                // 更新端口
                try
                {
                    // 3389 is the standard RDP port. It is only written when AdvancedSettings2
                    // could be read; otherwise the control keeps its own port.
                    if (advancedSettings2 != null)
                    {
                        ((dynamic)advancedSettings2).RDPPort = 3389;
                    }
                }
                catch { }

                try
                {
                    // A null password leaves ClearTextPassword unset.
                    if (advancedSettings2 != null && _password != null)
                    {
                        ((dynamic)advancedSettings2).ClearTextPassword = _password;
                    }
                }
                catch { }

                // 配置安全选项
                try
                {
                    // CredSSP support can only be enabled through AdvancedSettings6. Without that
                    // interface, the control's own default stays in place.
                    if (advancedSettings6 != null)
                        ((dynamic)advancedSettings6).EnableCredSspSupport = true;
                }
                catch { }

                try
                {
                    if (advancedSettings9 != null)
                        ((dynamic)advancedSettings9).NegotiateSecurityLayer = false;
                }
                catch { }

                // 其他性能优化设置
                if (advancedSettings5 != null)
                {
                    // Clipboard redirection follows its own flag. RedirectDevices, here and in the
                    // AdvancedSettings6 block, plus RedirectDrives, RedirectDynamicDrives and
                    // RedirectDynamicDevices further down, all follow the single
                    // Vars.Instance.RedirectDrives flag.
                    try { ((dynamic)advancedSettings5).BitmapVirtualCache32BppSize = 48; } catch { }
                    try { ((dynamic)advancedSettings5).RedirectClipboard = Vars.Instance.RedirectClipboard; } catch { }
                    try { ((dynamic)advancedSettings5).RedirectDevices = Vars.Instance.RedirectDrives; } catch { }
                    try { ((dynamic)advancedSettings5).RedirectPOSDevices = true; } catch { }
                }

                // AdvancedSettings7 takes precedence. Only when it is missing are
                // BitmapPersistence and PerformanceFlags written, with the same values, to the
                // oldest AdvancedSettings object instead.
                if (advancedSettings7 != null)
                {
                    try { ((dynamic)advancedSettings7).RedirectDirectX = true; } catch { }
                    try { ((dynamic)advancedSettings7).BitmapPersistence = 1; } catch { }
                    try { ((dynamic)advancedSettings7).PerformanceFlags = 192; } catch { }
                    try { ((dynamic)advancedSettings7).SmartSizing = true; } catch { }
                    try { ((dynamic)advancedSettings7).VideoPlaybackMode = 1; } catch { }
                    try { ((dynamic)advancedSettings7).NetworkConnectionType = 5; } catch { }
                }
                else if (advancedSettings != null)
                {
                    try { ((dynamic)advancedSettings).BitmapPersistence = 1; } catch { }
                    try { ((dynamic)advancedSettings).PerformanceFlags = 192; } catch { }
                }

                try
                {
                    if (advancedSettings8 != null)
                        ((dynamic)advancedSettings8).ClientProtocolSpec = 0;
                }
                catch { }

                // Drives follow the shared flag, while printers are redirected whenever
                // AdvancedSettings5 exists.
                if (advancedSettings5 != null)
                {
                    try { ((dynamic)advancedSettings5).RedirectDrives = Vars.Instance.RedirectDrives; } catch { }
                    try { ((dynamic)advancedSettings5).RedirectPrinters = true; } catch { }
                }

                // ConnectToAdministerServer and AcceleratorPassthrough are set regardless of the
                // fullscreen or redirect flags.
                if (advancedSettings6 != null)
                {
                    try { ((dynamic)advancedSettings6).ConnectToAdministerServer = true; } catch { }
                    try { ((dynamic)advancedSettings6).AcceleratorPassthrough = 1; } catch { }
                    try { ((dynamic)advancedSettings6).RedirectDevices = Vars.Instance.RedirectDrives; } catch { }
                }

                // These settings go to the object returned by GetOcx rather than to an
                // AdvancedSettings interface.
                if (advancedSettings9 != null)
                {
                    try { ((dynamic)advancedSettings9).RedirectDynamicDrives = Vars.Instance.RedirectDrives; } catch { }
                    try { ((dynamic)advancedSettings9).RedirectDynamicDevices = Vars.Instance.RedirectDrives; } catch { }
                }

                // 音频配置
                if (advancedSettings7 != null)
                {
                    // Audio capture and port redirection are turned on whenever AdvancedSettings7
                    // exists, independent of the Vars flags.
                    try { ((dynamic)advancedSettings7).AudioRedirectionMode = 0; } catch { }
                    try { ((dynamic)advancedSettings7).AudioQualityMode = 0; } catch { }
                    try { ((dynamic)advancedSettings7).AudioCaptureRedirectionMode = true; } catch { }
                    try { ((dynamic)advancedSettings7).RedirectPorts = true; } catch { }
                }

                // 改进的窗口模式设置
                try
                {
                    // Set only in fullscreen mode, the same flag that made the constructor
                    // maximize the window and remove its border.
                    if (Vars.Instance.fullscreen && advancedSettings7 != null)
                        ((dynamic)advancedSettings7).ContainerHandledFullScreen = 1;
                }
                catch { }

                // 禁用连接栏
                try
                {
                    // Applied through the GetOcx object, and skipped silently if that object lacks
                    // the property.
                    if (advancedSettings10 != null)
                        ((dynamic)advancedSettings10).DisableConnectionBar = true;
                }
                catch { }

                // 连接RDP
                ((dynamic)_rdpControl).Connect();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"配置RDP连接时出错: {ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
        }

        /// <summary>
        /// 窗口大小变更时调整RDP会话显示
        /// </summary>
        private void Rdp_Resize(object sender, EventArgs e)
        {
            // Resize also fires when the constructor sets Width or the maximized state, while
            // _rdpControl is still null. The guard below returns until the control reports
            // Connected as 1, so only a live session is resized.
            try
            {
                // 确保控件已经连接且有效
                if (_rdpControl == null || ((dynamic)_rdpControl).Connected != 1)
                    return;

                // 获取当前窗口尺寸
                int newWidth = ClientSize.Width;
                int newHeight = ClientSize.Height;
                // A percentage from GetWindowsScaling, such as 100 or 150. It is passed as both
                // the desktop and the device scale factor, and the client size serves as both
                // desktop and physical size.
                uint dpi = (uint)GetWindowsScaling();

                // 记录调整信息
                Config.Consolelog($"窗口调整大小: 宽度={newWidth}, 高度={newHeight}, DPI缩放={dpi}%");

                // 尝试使用UpdateSessionDisplaySettings方法
                try
                {
                    // 检查窗口尺寸是否有效
                    if (newWidth > 0 && newHeight > 0)
                    {
                        ((dynamic)_rdpControl).UpdateSessionDisplaySettings(
                            (uint)newWidth, (uint)newHeight,
                            (uint)newWidth, (uint)newHeight,
                            0, dpi, dpi);

                        Config.Consolelog("会话显示设置已更新");
                    }
                    else
                    {
                        // Minimizing the window gives a 0x0 client area, which lands here and
                        // leaves the session size unchanged.
                        Config.Consolelog("窗口尺寸无效，跳过更新显示设置");
                    }
                }
                catch (Exception refreshEx)
                {
                    // If the control class or session rejects UpdateSessionDisplaySettings,
                    // DesktopWidth and DesktopHeight are set instead, again only for positive
                    // sizes. Errors from that fallback are ignored.
                    Config.Consolelog($"更新会话显示设置失败: {refreshEx.Message}");

                    // 尝试备用方法
                    try
                    {
                        if (newWidth > 0 && newHeight > 0)
                        {
                            ((dynamic)_rdpControl).DesktopWidth = newWidth;
                            ((dynamic)_rdpControl).DesktopHeight = newHeight;
                            Config.Consolelog("使用替代方法更新桌面尺寸");
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                // Resize errors are only logged, so a failed resize never closes the session or
                // the form.
                Config.Consolelog($"调整远程会话大小时出错: {ex.Message}");
            }
        }

        /// <summary>
        /// 远程连接断开事件处理
        /// </summary>
        private void rdpConnection_OnDisconnected(object sender, AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEvent e)
        {
            // The form closes on every disconnect, whatever reason code e carries.
            this.Close();
        }

        /// <summary>
        /// The RDP control sits in Controls, so base.Dispose releases it along with the form.
        /// components only covers designer-created components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Hooks Load and Resize, which drive connection setup and session resizing. The window
        /// icon is read from the form's resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Rdp));
            this.SuspendLayout();
            // 
            // Rdp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Rdp";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GARROVIO";
            this.Load += new System.EventHandler(this.Rdp_Load);
            this.Resize += new System.EventHandler(this.Rdp_Resize);
            this.ResumeLayout(false);
        }

        // 代码缓存类
        public class Code
        {
            /// <summary>
            /// Pairs a bool array with an int array. length is copied from ints in the constructor,
            /// so it does not track later reassignment of ints, and a null ints throws there.
            /// </summary>
            public bool[] bools;
            public int[] ints;
            public int length;
            public Code(bool[] bools, int[] ints)
            {
                this.bools = bools;
                this.ints = ints;
                this.length = ints.Length;
            }
        }
    }
}
