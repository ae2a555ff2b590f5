using Newtonsoft.Json;
using norsanor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace norsanor.Froms
{
    public class ChangeUserInfoForm : Form
    {
        /// <summary>
        /// Scheme-qualified server root; it stays null when no server is configured.
        /// </summary>
        private string baseUrl;

        // Controls
        private TextBox passwordBox;
        private TextBox phoneBox;
        private TextBox nicknameBox;
        private Label usernameLabel;
        private Button submitButton;
        private Button cancelButton;
        private Label loadingLabel;

        // 动态效果
        private System.Windows.Forms.Timer animationTimer;
        /// <summary>
        /// Number of dots shown after the loading text; ShowLoading resets it.
        /// </summary>
        private int dotCount = 0;

        public ChangeUserInfoForm()
        {
            InitializeComponent();
            var configuredBaseUrl = Vars.Instance.server;
            if (!string.IsNullOrEmpty(configuredBaseUrl))
            {
                if (!configuredBaseUrl.StartsWith("http://") &&
                    !configuredBaseUrl.StartsWith("https://"))
                {
                    configuredBaseUrl = "https://" + configuredBaseUrl;
                }
                baseUrl = configuredBaseUrl;
            }
            else
            {
                MessageBox.Show("服务器地址未设置", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Closing before the window exists would dispose the form under its caller's
                // ShowDialog, so it closes once loaded.
                this.Load += (s, e) => this.Close();
            }
        }

        private void InitializeComponent()
        {
            this.Text = "修改用户信息";
            this.ClientSize = new Size(400, 300);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;

            var usernameTitleLabel = new Label { Text = "用户名:", Location = new Point(30, 20), AutoSize = true };
            this.Controls.Add(usernameTitleLabel);

            usernameLabel = new Label { Text = Vars.Instance.Username ?? "未知用户", Location = new Point(120, 20), AutoSize = true };
            usernameLabel.Font = new Font(usernameLabel.Font, FontStyle.Bold);
            this.Controls.Add(usernameLabel);

            var passwordTitleLabel = new Label { Text = "新密码:", Location = new Point(30, 60), AutoSize = true };
            this.Controls.Add(passwordTitleLabel);

            passwordBox = new TextBox { Location = new Point(120, 57), Size = new Size(220, 25), UseSystemPasswordChar = true };
            this.Controls.Add(passwordBox);

            var phoneTitleLabel = new Label { Text = "手机号:", Location = new Point(30, 100), AutoSize = true };
            this.Controls.Add(phoneTitleLabel);

            phoneBox = new TextBox { Location = new Point(120, 97), Size = new Size(220, 25) };
            this.Controls.Add(phoneBox);

            var nicknameTitleLabel = new Label { Text = "姓名:", Location = new Point(30, 140), AutoSize = true };
            this.Controls.Add(nicknameTitleLabel);

            nicknameBox = new TextBox { Location = new Point(120, 137), Size = new Size(220, 25) };
            this.Controls.Add(nicknameBox);

            submitButton = new Button { Text = "确定", Location = new Point(120, 200), Size = new Size(75, 30) };
            submitButton.Click += SubmitButton_Click;
            this.Controls.Add(submitButton);

            cancelButton = new Button { Text = "取消", Location = new Point(220, 200), Size = new Size(75, 30) };
            cancelButton.Click += CancelButton_Click;
            this.Controls.Add(cancelButton);

            loadingLabel = new Label { Text = "处理中...", Location = new Point(160, 250), AutoSize = true, ForeColor = Color.Blue, Visible = false };
            this.Controls.Add(loadingLabel);

            // 初始化动画 Timer
            animationTimer = new System.Windows.Forms.Timer();
            animationTimer.Interval = 500; // 每500ms更新一次
            animationTimer.Tick += AnimationTimer_Tick;
        }

        private void AnimationTimer_Tick(object sender, EventArgs e)
        {
            // Traced from the reset value: 0 gives 1, then 2, then 3, and 3 wraps back to 1, so
            // the label cycles through one to three dots.
            dotCount = (dotCount % 3) + 1;
            loadingLabel.Text = "处理中" + new string('.', dotCount);
        }

        /// <summary>
        /// Disables all three inputs and both buttons so another submit cannot start while a
        /// request is pending.
        /// </summary>
        private void ShowLoading()
        {
            passwordBox.Enabled = false;
            phoneBox.Enabled = false;
            nicknameBox.Enabled = false;
            submitButton.Enabled = false;
            cancelButton.Enabled = false;
            loadingLabel.Visible = true;
            // After the reset the label starts at three dots, and the first tick shows one dot.
            dotCount = 0;
            loadingLabel.Text = "处理中...";
            animationTimer.Start();
        }

        /// <summary>
        /// Reverses ShowLoading; because it is called from finally, it also runs on the early
        /// return, where re-enabling controls and stopping a stopped timer change nothing.
        /// </summary>
        private void HideLoading()
        {
            passwordBox.Enabled = true;
            phoneBox.Enabled = true;
            nicknameBox.Enabled = true;
            submitButton.Enabled = true;
            cancelButton.Enabled = true;
            loadingLabel.Visible = false;
            animationTimer.Stop();
        }

        /// <summary>
        /// Exceptions from the request and parsing are caught here, so they do not escape this
        /// async void handler.
        /// </summary>
        private async void SubmitButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Require at least one field to be filled
                if (string.IsNullOrEmpty(passwordBox.Text) &&
                    string.IsNullOrEmpty(phoneBox.Text) &&
                    string.IsNullOrEmpty(nicknameBox.Text))
                {
                    MessageBox.Show("请至少填写一项需要修改的信息", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                ShowLoading();

                // Build update request (only include non-empty fields)
                var body = new Dictionary<string, string>();
                // A blank box is left out of the request rather than sent as an empty value.
                if (!string.IsNullOrEmpty(passwordBox.Text))
                    body.Add("password", passwordBox.Text);

                if (!string.IsNullOrEmpty(phoneBox.Text))
                    body.Add("phone", phoneBox.Text);

                if (!string.IsNullOrEmpty(nicknameBox.Text))
                    body.Add("nickname", nicknameBox.Text);

                // 发送请求（使用表单方式）
                string result = await HttpUtils.PostFormAsync(baseUrl + "/api/user/"+Vars.Instance.userId, body, Vars.Instance.token);

                // Parse result
                if (result != null)
                {
                    // Parsed without a fixed type; success needs a status member equal to
                    // "success", and any other reply goes to the error branch.
                    dynamic response = JsonConvert.DeserializeObject(result);

                    if (response != null && (response["status"] == "success"))
                    {
                        MessageBox.Show("用户信息修改成功", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        // If password was changed, update stored credentials
                        if (!string.IsNullOrEmpty(passwordBox.Text) && Vars.Instance.save_user)
                        {
                            // The new password is kept locally only when credentials are being
                            // saved, and then the configuration is written.
                            Vars.Instance.Password = passwordBox.Text;
                            Config.Save_config(false);
                        }

                        this.Close();

                    }
                    else
                    {
                        string errorMessage = "修改失败";
                        // Uses the server's message when the reply has one, otherwise the generic
                        // text.
                        if (response != null && response["message"] != null)
                            errorMessage = response["message"].ToString();
                        MessageBox.Show("修改用户信息失败: " + errorMessage, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    // A null result from the request is treated as a failure.
                    MessageBox.Show("修改用户信息失败，请稍后重试", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("发生错误: " + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                HideLoading();
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {

            // Closes without sending anything.
            this.Close();
        }
    }
}
