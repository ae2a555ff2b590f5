using System.IO;
using System.Linq;
using System.Windows.Forms;
using norsanor.Froms;
using Xunit;
using static norsanor.Tests.Ui;

namespace norsanor.Tests
{
    public class LoginTests
    {
        [Fact]
        public void StartLoadsTheIniAndShowsWelcomeAndFooter()
        {
            Run(null, () =>
            {
                Vars.Instance.welcome = "欢迎 test";
                Vars.Instance.footer = "Footer test";
                Config.Save_config(false);
                // A fresh Vars means the labels can only show what the entry point reads back from
                // the ini.
                Vars._Instance = new Vars();
                string[] shown = null;
                // Registered before the entry point runs, since the labels must have been read by
                // the time Invoke returns.
                WhenShown<Login>(login =>
                {
                    shown = All<Label>(login).Select(l => l.Text).ToArray();
                    login.Close();
                });
                typeof(Login).Assembly.EntryPoint.Invoke(null, null);
                Assert.Contains("欢迎 test", shown);
                Assert.Contains("Footer test", shown);
            });
        }

        [Fact]
        public void GoodLoginKeepsTheSessionAndOpensTheVmList()
        {
            using (var server = new ApiServer())
                Run(server, () =>
                {
                    Assert.NotNull(LogIn("alice", "alice123", 2));
                    Assert.False(string.IsNullOrEmpty(Vars.Instance.token));
                    Assert.Equal("1", Vars.Instance.userId);
                    Assert.Equal("hyperv", Vars.Instance.backendtype);
                    Assert.Null(Open<Login>());
                    // The username reaches the config file only when save_user is on.
                    Assert.Contains("Username=alice", File.ReadAllText(Vars.Instance.configfile));
                });
        }

        [Fact]
        public void LoginErrorsShowAMessageAndKeepTheLoginWindow()
        {
            using (var server = new ApiServer())
                Run(server, () =>
                {
                    var login = new Login();
                    login.Show();
                    var boxes = All<TextBox>(login).ToList();
                    boxes[0].Text = "alice";
                    Click(login, "登录");
                    WaitUntil(() => Messages.Contains("请输入用户名和密码"));
                    // Gives any stray request time to arrive before checking that none was sent.
                    Settle(300);
                    Assert.False(server.Got("POST /api/login"));

                    boxes[1].Text = "wrong";
                    Click(login, "登录");
                    WaitUntil(() => Messages.Any(m => m.Contains("用户名或密码错误")));
                    // A rejected login must not leave a token behind.
                    Assert.Null(Vars.Instance.token);

                    // With the server gone the request gets no reply, and the login window has to
                    // stay.
                    server.Dispose();
                    Click(login, "登录");
                    WaitUntil(() => Messages.Any(m => m.Contains("无法连接到服务器")));
                    Assert.True(login.Visible);
                    Assert.Null(Open<Vmlist>());
                });
        }
    }
}
