using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace norsanor.Froms
{
    /// <summary>
    /// Login window: sends the username and password to the server, keeps the session in Vars and
    /// opens the VM list. Settings are opened from here.
    /// </summary>
    public class Login : Form
    {
        private Label welcomeLabel;
        private Label footerLabel;
        private TextBox usernameBox;
        private TextBox passwordBox;
        private Button loginButton;
        private Button settingButton;

        public Login()
        {
            InitializeComponent();
            // Runs after InitializeComponent because that sets a sizable, centred window. In the
            // other order the full-screen settings would be overwritten.
            if (Vars.Instance.fullscreen)
            {
                this.FormBorderStyle = FormBorderStyle.None;
                // Manual placement keeps the Bounds set below. With CenterScreen the window would
                // be placed again when shown.
                this.StartPosition = FormStartPosition.Manual;
                this.Bounds = Screen.PrimaryScreen.Bounds;
            }
        }

        private void InitializeComponent()
        {
            this.Text = "登录";
            this.Size = new Size(1000, 600);
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackgroundImage = Properties.Resources.background;
            this.BackgroundImageLayout = ImageLayout.Stretch;

            // Controls without anchors keep their place relative to the centre when the window is
            // resized or made full screen.
            welcomeLabel = new Label { Text = Vars.Instance.welcome, Location = new Point(200, 120), Size = new Size(584, 40), TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.Transparent, Anchor = AnchorStyles.None };
            welcomeLabel.Font = new Font(welcomeLabel.Font.FontFamily, 20, FontStyle.Bold);
            this.Controls.Add(welcomeLabel);

            var usernameTitleLabel = new Label { Text = "用户名:", Location = new Point(330, 213), AutoSize = true, BackColor = Color.Transparent, Anchor = AnchorStyles.None };
            this.Controls.Add(usernameTitleLabel);

            usernameBox = new TextBox { Text = Vars.Instance.Username, Location = new Point(400, 210), Size = new Size(220, 25), Anchor = AnchorStyles.None };
            this.Controls.Add(usernameBox);

            var passwordTitleLabel = new Label { Text = "密码:", Location = new Point(330, 253), AutoSize = true, BackColor = Color.Transparent, Anchor = AnchorStyles.None };
            this.Controls.Add(passwordTitleLabel);

            passwordBox = new TextBox { Text = Vars.Instance.Password, Location = new Point(400, 250), Size = new Size(220, 25), UseSystemPasswordChar = true, Anchor = AnchorStyles.None };
            this.Controls.Add(passwordBox);

            loginButton = new Button { Text = "登录", Location = new Point(400, 300), Size = new Size(100, 30), Anchor = AnchorStyles.None };
            loginButton.Click += LoginButton_Click;
            this.Controls.Add(loginButton);
            this.AcceptButton = loginButton;

            settingButton = new Button { Text = "设置", Location = new Point(520, 300), Size = new Size(100, 30), Anchor = AnchorStyles.None };
            settingButton.Click += SettingButton_Click;
            this.Controls.Add(settingButton);

            footerLabel = new Label { Text = Vars.Instance.footer, Location = new Point(200, 510), Size = new Size(584, 25), TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.Transparent, Anchor = AnchorStyles.Bottom };
            this.Controls.Add(footerLabel);
        }

        /// <summary>
        /// This is an async void event handler, so every failure has to be caught here. Nothing
        /// awaits it.
        /// </summary>
        private async void LoginButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(usernameBox.Text) || string.IsNullOrEmpty(passwordBox.Text))
            {
                MessageBox.Show("请输入用户名和密码", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            string server = Vars.Instance.server;
            if (string.IsNullOrEmpty(server))
            {
                MessageBox.Show("服务器地址未设置，请先设置服务器地址", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (!server.StartsWith("http://") && !server.StartsWith("https://"))
            {
                server = "https://" + server;
            }

            // Disabled so that neither a second click nor Enter (the AcceptButton) can start a
            // parallel login. The finally block re-enables it on every path, including the early
            // returns.
            loginButton.Enabled = false;
            try
            {
                var form = new Dictionary<string, string>
                {
                    { "username", usernameBox.Text },
                    { "password", passwordBox.Text }
                };
                // The code treats a null result as the server being unreachable, not as a rejected
                // login.
                string result = await HttpUtils.PostFormAsync(server + "/api/login", form, null);
                if (result == null)
                {
                    MessageBox.Show("无法连接到服务器，请检查服务器地址", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                dynamic response = JsonConvert.DeserializeObject(result);
                if (response == null || response.status != "success")
                {
                    MessageBox.Show("登录失败: " + response?.message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // The session is stored only after a successful reply, so a failed attempt leaves
                // the earlier token untouched.
                Vars.Instance.Username = usernameBox.Text;
                Vars.Instance.Password = passwordBox.Text;
                Vars.Instance.token = response.data.token;
                Vars.Instance.userId = response.data.userId;
                Vars.Instance.backendtype = response.data.backendtype;
                if (Vars.Instance.save_user)
                {
                    Config.Save_config(false);
                }

                // Hidden rather than closed, so the same window can be shown again after logout or
                // when the list closes.
                this.Hide();
                new Vmlist().Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show("登录失败: " + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                loginButton.Enabled = true;
            }
        }

        private void SettingButton_Click(object sender, EventArgs e)
        {
            using (Setting setting = new Setting())
            {
                setting.ShowDialog(this);
            }
        }
    }
}
