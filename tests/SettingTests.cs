/*
 * Tests the settings dialog and the login window by setting fields on the shared Vars.Instance,
 * opening forms and operating controls by caption. They then check the saved config file and what
 * Config.Load_config reads back into a fresh Vars. The fullscreen test passes an ApiServer because
 * it logs in to reach the VM list, while the others pass null.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using norsanor.Froms;
using Xunit;
using static norsanor.Tests.Ui;

namespace norsanor.Tests
{
    public class SettingTests
    {
        [Fact]
        public void SettingsSavedFromTheDialogAreReadBackAtTheNextStart()
        {
            Run(null, () =>
            {
                Vars.Instance.Password = "s3cret";
                var login = new Login();
                login.Show();
                // The handler is registered before the settings click so that it is in place when
                // that click opens the dialog.
                WhenShown<Setting>(setting =>
                {
                    Find<TextBox>(setting, "").Text = "vdi.example.com:8443";
                    Find<CheckBox>(setting, "增强模式").Checked = false;
                    Find<CheckBox>(setting, "状态栏").Checked = false;
                    Find<CheckBox>(setting, "自动连接").Checked = true;
                    Find<CheckBox>(setting, "设备重定向").Checked = false;
                    Find<CheckBox>(setting, "剪切板重定向").Checked = false;
                    Find<RadioButton>(setting, "控制台连接").Checked = true;
                    // Index 1 of the only combo box is expected to load back as rdp_tool "axrdp".
                    All<ComboBox>(setting).Single().SelectedIndex = 1;
                    Click(setting, "保存配置");
                    setting.Close();
                });
                Click(login, "设置");
                Assert.Contains("配置文件已保存", Messages);
                // The password must not appear in the file as plain text, yet it is expected back
                // unchanged after reloading.
                Assert.DoesNotContain("s3cret", File.ReadAllText(Vars.Instance.configfile));

                // Replacing the singleton drops every in-memory value, so the asserts below see
                // only what Load_config read from the file.
                Vars._Instance = new Vars();
                Config.Load_config();
                Vars loaded = Vars.Instance;
                Assert.Equal("https://vdi.example.com:8443", loaded.server);
                Assert.Equal("s3cret", loaded.Password);
                Assert.False(loaded.enhance_mode || loaded.bar || loaded.RedirectDrives || loaded.RedirectClipboard);
                Assert.True(loaded.autostart);
                Assert.Equal("console", loaded.preferred_connection);
                Assert.Equal("axrdp", loaded.rdp_tool);
            });
        }

        [Fact]
        public void SettingShowsTheAutostartInForceAndSavesIt()
        {
            Run(null, () =>
            {
                Vars.Instance.autostart = true;
                using (var setting = new Setting())
                {
                    setting.Show();
                    // The checkbox must reflect autostart as it was set in Vars before the dialog
                    // opened.
                    Assert.True(Find<CheckBox>(setting, "自动连接").Checked);
                    Click(setting, "保存配置");
                }
                Assert.Contains("Autostart=True", File.ReadAllText(Vars.Instance.configfile));
            });
        }

        [Fact]
        public void FullscreenCoversTheScreenAndSettingsRestoresTheLoginWindowAtOnce()
        {
            using (var server = new ApiServer())
                Run(server, () =>
                {
                    Vars.Instance.fullscreen = true;
                    var login = new Login();
                    login.Show();
                    Assert.Equal(Screen.PrimaryScreen.Bounds, login.Bounds);
                    Assert.Equal(FormBorderStyle.None, login.FormBorderStyle);

                    WhenShown<Setting>(setting =>
                    {
                        Find<CheckBox>(setting, "全屏").Checked = false;
                        setting.Close();
                    });
                    Click(login, "设置");
                    // Unchecking fullscreen must take effect as soon as the dialog closes, giving
                    // a 1000 by 600 sizable window without a restart.
                    Assert.Equal(new Size(1000, 600), login.Size);
                    Assert.Equal(FormBorderStyle.Sizable, login.FormBorderStyle);

                    // With the flag set again, the VM list opened after login must be borderless
                    // too.
                    Vars.Instance.fullscreen = true;
                    Vmlist list = LogIn("alice", "alice123", 2);
                    Assert.Equal(FormBorderStyle.None, list.FormBorderStyle);
                });
        }
    }
}
