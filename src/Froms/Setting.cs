/*
 * Edits the shared Vars settings in a form. The designer code builds the fixed controls, and the
 * constructor copies the current Vars values into them. It then adds two group boxes in code and
 * moves the save button below them. Each change handler writes its value straight back into
 * Vars.Instance, so edits take effect in memory at once and the save button only calls
 * Config.Save_config. The fullscreen box also reshapes the first open Login form immediately.
 */
using System;
using System.Windows.Forms;

namespace norsanor.Froms
{
    public class Setting : Form
    {
        
        // 成员变量声明
        private System.Windows.Forms.GroupBox connectionGroupBox;
        private System.Windows.Forms.RadioButton rdpRadioButton;
        private System.Windows.Forms.RadioButton consoleRadioButton;
        
        // RDP工具相关控件声明
        private System.Windows.Forms.GroupBox rdpToolGroupBox;
        private System.Windows.Forms.ComboBox rdpToolComboBox;
        private System.Windows.Forms.Label rdpToolLabel;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox server_box;
        private System.Windows.Forms.CheckBox fullscreen_check;
        private System.Windows.Forms.Button save_button;
        private System.Windows.Forms.CheckBox enhancemod_check;
        private System.Windows.Forms.CheckBox bar_box;
        private System.Windows.Forms.CheckBox autostart_box;
        private System.Windows.Forms.CheckBox device;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox clipboard_box;
        
        public Setting()
        {
            InitializeComponent();
            // The title shows the version string held in Vars, so the form needs no version logic
            // of its own.
            this.Text = "设置 版本号: " + Vars.Instance.version;
            server_box.Text = Vars.Instance.server;
            // The handlers are already subscribed in InitializeComponent, so an assignment that
            // changes a box's state raises CheckedChanged. For example, a stored fullscreen of
            // true reshapes the Login form as soon as this form is built; the other handlers just
            // write the same value back.
            fullscreen_check.Checked = Vars.Instance.fullscreen;
            enhancemod_check.Checked = Vars.Instance.enhance_mode;
            bar_box.Checked = Vars.Instance.bar;
            autostart_box.Checked = Vars.Instance.autostart;
            clipboard_box.Checked = Vars.Instance.RedirectClipboard;
            device.Checked = Vars.Instance.RedirectDrives;
            
            // 添加首选连接方式设置
            AddPreferredConnectionSetting();
            // 初始化RDP工具设置
            AddRdpToolSetting();
            
            // 调整保存按钮位置
            RepositionSaveButton();
        }
        
        // 添加首选连接方式设置
        private void AddPreferredConnectionSetting()
        {
            // 创建GroupBox
            connectionGroupBox = new System.Windows.Forms.GroupBox();
            connectionGroupBox.Text = "首选连接方式";
            connectionGroupBox.Size = new System.Drawing.Size(150, 100);
            connectionGroupBox.Location = new System.Drawing.Point(50, 190);

            // 创建RDP单选按钮
            rdpRadioButton = new System.Windows.Forms.RadioButton();
            rdpRadioButton.Text = "RDP连接";
            rdpRadioButton.Location = new System.Drawing.Point(20, 30);
            // A preferred_connection other than "rdp" or "console" leaves both radio buttons
            // unchecked.
            rdpRadioButton.Checked = Vars.Instance.preferred_connection == "rdp";
            // The handler is attached only after Checked is set, so the initial state does not
            // write back to Vars.
            rdpRadioButton.CheckedChanged += new System.EventHandler(PreferredConnection_CheckedChanged);

            // 创建控制台单选按钮
            consoleRadioButton = new System.Windows.Forms.RadioButton();
            consoleRadioButton.Text = "控制台连接";
            consoleRadioButton.Location = new System.Drawing.Point(20, 60);
            consoleRadioButton.Checked = Vars.Instance.preferred_connection == "console";
            consoleRadioButton.CheckedChanged += new System.EventHandler(PreferredConnection_CheckedChanged);

            // 控制台连接在Proxmox后端不可用，只在Hyper-V时启用
            if (Vars.Instance.backendtype != "hyperv")
            {
                // Any backendtype other than "hyperv" disables the console choice and marks the
                // label as Hyper-V only.
                consoleRadioButton.Enabled = false;
                consoleRadioButton.Text = "控制台连接 (仅限Hyper-V)";
            }

            // 添加控件到GroupBox
            connectionGroupBox.Controls.Add(rdpRadioButton);
            connectionGroupBox.Controls.Add(consoleRadioButton);

            // 添加GroupBox到窗体
            this.Controls.Add(connectionGroupBox);
        }
        
        // 添加RDP工具设置
        private void AddRdpToolSetting()
        {
            // 创建GroupBox
            rdpToolGroupBox = new System.Windows.Forms.GroupBox();
            rdpToolGroupBox.Text = "RDP工具选择";
            rdpToolGroupBox.Size = new System.Drawing.Size(150, 100);
            rdpToolGroupBox.Location = new System.Drawing.Point(250, 190);

            // 创建标签
            rdpToolLabel = new System.Windows.Forms.Label();
            rdpToolLabel.Text = "选择RDP工具:";
            rdpToolLabel.AutoSize = true;
            rdpToolLabel.Location = new System.Drawing.Point(20, 30);

            // 创建下拉框
            rdpToolComboBox = new System.Windows.Forms.ComboBox();
            // DropDownList stops typed text, so the index can only point at one of the two items
            // added below.
            rdpToolComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            rdpToolComboBox.Location = new System.Drawing.Point(20, 50);
            rdpToolComboBox.Size = new System.Drawing.Size(100, 25);
            
            // 添加选项
            rdpToolComboBox.Items.Add("mstsc (系统自带)");
            rdpToolComboBox.Items.Add("axrdp (内置控件)");
            
            // 设置默认选中项
            if (Vars.Instance.rdp_tool == "mstsc")
            {
                // SelectedIndexChanged is subscribed only after this selection. An unrecognised
                // rdp_tool is therefore shown as mstsc but stays unchanged in Vars until the user
                // picks an entry.
                rdpToolComboBox.SelectedIndex = 0;
            }
            else if (Vars.Instance.rdp_tool == "axrdp")
            {
                rdpToolComboBox.SelectedIndex = 1;
            }
            else
            {
                rdpToolComboBox.SelectedIndex = 0; // 默认使用mstsc
            }
            
            // 添加选择变化事件
            rdpToolComboBox.SelectedIndexChanged += new System.EventHandler(RdpTool_SelectedIndexChanged);

            // 添加控件到GroupBox
            rdpToolGroupBox.Controls.Add(rdpToolLabel);
            rdpToolGroupBox.Controls.Add(rdpToolComboBox);

            // 添加GroupBox到窗体
            this.Controls.Add(rdpToolGroupBox);
        }
        
        // 调整保存按钮位置到新控件下方
        private void RepositionSaveButton()
        {
            // 重新计算保存按钮的位置，确保它在两个GroupBox下方
            int maxBottom = Math.Max(
                connectionGroupBox.Location.Y + connectionGroupBox.Height,
                rdpToolGroupBox.Location.Y + rdpToolGroupBox.Height
            );
            
            // 设置保存按钮位置，水平居中于窗体
            int buttonX = (this.ClientSize.Width - save_button.Width) / 2;
            // With the designer sizes, both group boxes end at 190 + 100 = 290. The button then
            // lands at x = (456 − 75) / 2 = 190 (integer division) and y = 310, and the client
            // height becomes 310 + 23 + 30 = 363. This method reads both group boxes, so it must
            // run after AddPreferredConnectionSetting and AddRdpToolSetting.
            int buttonY = maxBottom + 20;
            
            save_button.Location = new System.Drawing.Point(buttonX, buttonY);
            
            // 调整窗体高度以容纳所有控件
            this.ClientSize = new System.Drawing.Size(
                this.ClientSize.Width, 
                buttonY + save_button.Height + 30
            );
        }

        // RDP工具选择变更事件处理方法
        private void RdpTool_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The indices match the order in which the items were added in AddRdpToolSetting.
            // Reordering those items means changing this mapping too.
            if (rdpToolComboBox.SelectedIndex == 0)
            {
                Vars.Instance.rdp_tool = "mstsc";
            }
            else if (rdpToolComboBox.SelectedIndex == 1)
            {
                Vars.Instance.rdp_tool = "axrdp";
            }
        }

        // 连接方式选择变更事件处理方法
        private void PreferredConnection_CheckedChanged(object sender, EventArgs e)
        {
            // Switching buttons raises this handler twice, once for the button losing its check
            // and once for the one gaining it. Reading the current state rather than the sender
            // makes both calls store the same value.
            if (rdpRadioButton.Checked)
            {
                Vars.Instance.preferred_connection = "rdp";
            }
            else if (consoleRadioButton.Checked)
            {
                Vars.Instance.preferred_connection = "console";
            }
        }

        private void server_box_TextChanged(object sender, EventArgs e)
        {
            // Every keystroke is stored as typed, with no trimming or validation.
            Vars.Instance.server = server_box.Text;
        }


        private void fullscreen_check_CheckedChanged(object sender, EventArgs e)
        {
            Vars.Instance.fullscreen = fullscreen_check.Checked;
            // TopMost is set on this settings form on every toggle, whichever way the box goes.
            this.TopMost = true;
            foreach (Form form in Application.OpenForms)
            {
                // Only the first open Login form is changed; the break below stops the search
                // there.
                if (form is Login)
                {
                    if (fullscreen_check.Checked)
                    {
                        // The window is returned to Normal before the bounds are set, so the new
                        // bounds apply to the visible window rather than only to its restored
                        // size.
                        form.WindowState = FormWindowState.Normal;
                        form.FormBorderStyle = FormBorderStyle.None;
                        form.StartPosition = FormStartPosition.Manual;
                        form.Bounds = Screen.PrimaryScreen.Bounds;
                    }
                    else
                    {
                        form.FormBorderStyle = FormBorderStyle.Sizable;
                        form.StartPosition = FormStartPosition.CenterScreen;
                        // Leaving fullscreen restores a fixed 1000×600 bordered window.
                        // StartPosition only matters when a form is first shown, so the Location
                        // below does the centring. For example, a 1920×1040 working area places it
                        // at (460, 220).
                        form.Size = new System.Drawing.Size(1000, 600);
                        form.WindowState = FormWindowState.Normal;
                        form.Location = new System.Drawing.Point(
                            (Screen.PrimaryScreen.WorkingArea.Width - form.Width) / 2,
                            (Screen.PrimaryScreen.WorkingArea.Height - form.Height) / 2
                        );
                    }
                    break;
                }
            }
        }

        private void enhancemod_check_CheckedChanged(object sender, EventArgs e)
        {
            Vars.Instance.enhance_mode = enhancemod_check.Checked;
        }

        private void save_button_Click(object sender, EventArgs e)
        {
            // The handlers have already written every edit into Vars.Instance, so the button
            // passes no values of its own.
            Config.Save_config(true);
        }

        private void bar_box_CheckedChanged(object sender, EventArgs e)
        {
            Vars.Instance.bar = bar_box.Checked;
        }

        private void autostart_box_CheckedChanged(object sender, EventArgs e)
        {
            Vars.Instance.autostart = autostart_box.Checked;
        }

        private void clipboard_box_CheckedChanged(object sender, EventArgs e)
        {
            Vars.Instance.RedirectClipboard = clipboard_box.Checked;
        }

        private void device_CheckedChanged(object sender, EventArgs e)
        {
            Vars.Instance.RedirectDrives = device.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            // Only a non-null components container is disposed.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Controls placed here use fixed pixel coordinates. The save button's designed position is
        /// overwritten later by RepositionSaveButton, and the code-built group boxes are added to
        /// the form after this method returns.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Setting));
            label1 = new Label();
            server_box = new TextBox();
            fullscreen_check = new CheckBox();
            save_button = new Button();
            enhancemod_check = new CheckBox();
            bar_box = new CheckBox();
            autostart_box = new CheckBox();
            device = new CheckBox();
            label2 = new Label();
            clipboard_box = new CheckBox();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(49, 69);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(77, 12);
            label1.TabIndex = 0;
            label1.Text = "服务器地址：";
            // 
            // server_box
            // 
            server_box.Location = new System.Drawing.Point(132, 66);
            server_box.Name = "server_box";
            server_box.Size = new System.Drawing.Size(180, 21);
            server_box.TabIndex = 1;
            server_box.TextChanged += server_box_TextChanged;
            // 
            // fullscreen_check
            // 
            fullscreen_check.AutoSize = true;
            fullscreen_check.Location = new System.Drawing.Point(51, 104);
            fullscreen_check.Name = "fullscreen_check";
            fullscreen_check.Size = new System.Drawing.Size(48, 16);
            fullscreen_check.TabIndex = 2;
            fullscreen_check.Text = "全屏";
            fullscreen_check.UseVisualStyleBackColor = true;
            fullscreen_check.CheckedChanged += fullscreen_check_CheckedChanged;
            // 
            // save_button
            // 
            save_button.Location = new System.Drawing.Point(286, 329);
            save_button.Name = "save_button";
            save_button.Size = new System.Drawing.Size(75, 23);
            save_button.TabIndex = 4;
            save_button.Text = "保存配置";
            save_button.UseVisualStyleBackColor = true;
            save_button.Click += save_button_Click;
            // 
            // enhancemod_check
            // 
            enhancemod_check.AutoSize = true;
            enhancemod_check.Location = new System.Drawing.Point(105, 104);
            enhancemod_check.Name = "enhancemod_check";
            enhancemod_check.Size = new System.Drawing.Size(72, 16);
            enhancemod_check.TabIndex = 5;
            enhancemod_check.Text = "增强模式";
            enhancemod_check.UseVisualStyleBackColor = true;
            enhancemod_check.CheckedChanged += enhancemod_check_CheckedChanged;
            // 
            // bar_box
            // 
            bar_box.AutoSize = true;
            bar_box.Location = new System.Drawing.Point(183, 104);
            bar_box.Name = "bar_box";
            bar_box.Size = new System.Drawing.Size(60, 16);
            bar_box.TabIndex = 6;
            bar_box.Text = "状态栏";
            bar_box.UseVisualStyleBackColor = true;
            bar_box.CheckedChanged += bar_box_CheckedChanged;
            // 
            // autostart_box
            // 
            autostart_box.AutoSize = true;
            autostart_box.Location = new System.Drawing.Point(249, 104);
            autostart_box.Name = "autostart_box";
            autostart_box.Size = new System.Drawing.Size(72, 16);
            autostart_box.TabIndex = 7;
            autostart_box.Text = "自动连接";
            autostart_box.UseVisualStyleBackColor = true;
            autostart_box.CheckedChanged += autostart_box_CheckedChanged;
            // 
            // device
            // 
            device.AutoSize = true;
            device.Location = new System.Drawing.Point(51, 161);
            device.Name = "device";
            device.Size = new System.Drawing.Size(84, 16);
            device.TabIndex = 8;
            device.Text = "设备重定向";
            device.UseVisualStyleBackColor = true;
            device.CheckedChanged+= device_CheckedChanged;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(49, 134);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(53, 12);
            label2.TabIndex = 9;
            label2.Text = "重定向：";
            // 
            // clipboard_box
            // 
            clipboard_box.AutoSize = true;
            clipboard_box.Location = new System.Drawing.Point(168, 161);
            clipboard_box.Name = "clipboard_box";
            clipboard_box.Size = new System.Drawing.Size(96, 16);
            clipboard_box.TabIndex = 10;
            clipboard_box.Text = "剪切板重定向";
            clipboard_box.UseVisualStyleBackColor = true;
            clipboard_box.CheckedChanged += clipboard_box_CheckedChanged;
            // 
            // Setting
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(456, 386);
            Controls.Add(clipboard_box);
            Controls.Add(label2);
            Controls.Add(device);
            Controls.Add(autostart_box);
            Controls.Add(bar_box);
            Controls.Add(enhancemod_check);
            Controls.Add(save_button);
            Controls.Add(fullscreen_check);
            Controls.Add(server_box);
            Controls.Add(label1);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Setting";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Setting";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
