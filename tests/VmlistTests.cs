/*
 * Logs in against a local ApiServer and checks the VM list window: its cards, status labels,
 * refresh, power actions, logout and the user-info dialog. Changes made directly through
 * server.Send stay hidden until the list reloads. Steps that reload the list are awaited with
 * WaitUntil and not asserted at once.
 */
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using norsanor.Froms;
using Xunit;
using static norsanor.Tests.Ui;

namespace norsanor.Tests
{
    public class VmlistTests
    {
        [Fact]
        public void EachVmBecomesAVisibleCardWithNameShortUuidAndStatus()
        {
            using (var server = new ApiServer())
                Run(server, () =>
                {
                    Vmlist list = LogIn("alice", "alice123", 2);
                    VmCard running = Card(list, "alice-win10");
                    VmCard stopped = Card(list, "alice-win11");
                    // Different locations show that each VM gets its own card.
                    Assert.NotEqual(running.Location, stopped.Location);
                    var texts = All<Label>(running).Select(l => l.Text).ToList();
                    // The short UUID keeps the first 8 and last 4 characters, so
                    // 6f1c2a3e-1b2c-4d5e-8f90-a1b2c3d4e5f6 becomes 6f1c2a3e...e5f6.
                    Assert.Contains("UUID: 6f1c2a3e...e5f6", texts);
                    Assert.Equal("状态: 运行中", Status(list, "alice-win10"));
                    Assert.Equal(Color.Green, All<Label>(running).First(l => l.Text == "状态: 运行中").ForeColor);
                    Assert.Equal("状态: 已关机", Status(list, "alice-win11"));
                });
        }

        [Fact]
        public void RefreshShowsAStatusChangedOnTheServer()
        {
            using (var server = new ApiServer())
                Run(server, () =>
                {
                    Vmlist list = LogIn("alice", "alice123", 2);
                    // Starting alice-win11 through the API with the session token changes only the
                    // server, so its card must still read powered off until the refresh.
                    server.Send(HttpMethod.Post, "/api/vm/7a2b3c4d-5e6f-4a1b-9c2d-3e4f5a6b7c8d/power/start", Vars.Instance.token);
                    Assert.Equal("状态: 已关机", Status(list, "alice-win11"));
                    VmCard old = Card(list, "alice-win11");
                    Click(list, "刷新");
                    WaitUntil(() => Status(list, "alice-win11") == "状态: 运行中");
                    // Refresh rebuilds the cards instead of updating them, so a card reference
                    // goes stale after any reload.
                    Assert.True(old.IsDisposed);
                });
        }

        [Fact]
        public void PowerActionsChangeTheStatusAndReloadTheList()
        {
            using (var server = new ApiServer())
                Run(server, () =>
                {
                    Vmlist list = LogIn("alice", "alice123", 2);
                    // Each action is awaited, and the card is looked up again each time because
                    // the earlier one may already be disposed.
                    MenuClick(Card(list, "alice-win10"), "关机");
                    WaitUntil(() => Status(list, "alice-win10") == "状态: 已关机");
                    MenuClick(Card(list, "alice-win10"), "重启");
                    WaitUntil(() => Status(list, "alice-win10") == "状态: 运行中");
                    MenuClick(Card(list, "alice-win11"), "开机");
                    WaitUntil(() => Status(list, "alice-win11") == "状态: 运行中");
                    Assert.True(server.Got("POST /api/vm/6f1c2a3e-1b2c-4d5e-8f90-a1b2c3d4e5f6/power/restart"));
                });
        }

        [Fact]
        public void LogoutAndClosingTheListShowTheLoginWindowAgain()
        {
            using (var server = new ApiServer())
                Run(server, () =>
                {
                    Vmlist list = LogIn("alice", "alice123", 2);
                    Login login = Application.OpenForms.OfType<Login>().Single();
                    // Logout must reveal the same login window and close the list.
                    Click(list, "注销");
                    Assert.True(login.Visible);
                    Assert.Null(Open<Vmlist>());

                    Click(login, "登录");
                    WaitUntil(() => Open<Vmlist>() != null && !login.Visible);
                    // Closing the list directly must also bring the login window back.
                    Open<Vmlist>().Close();
                    Assert.True(login.Visible);
                });
        }

        [Fact]
        public void ChangeUserInfoSendsOnlyFilledFieldsAndStoresANewPassword()
        {
            using (var server = new ApiServer())
                Run(server, () =>
                {
                    Vmlist list = LogIn("alice", "alice123", 2);
                    WhenShown<ChangeUserInfoForm>(form =>
                    {
                        // The first press, with every field empty, only warns; the second press
                        // follows filling in the second text box.
                        Click(form, "确定");
                        All<TextBox>(form).ElementAt(1).Text = "13900000000";
                        Click(form, "确定");
                    });
                    Click(list, "修改密码");
                    Assert.Equal(new[] { "请至少填写一项需要修改的信息", "用户信息修改成功" }, Messages);
                    // Exactly one request proves that the empty submit sent nothing.
                    Assert.Single(server.Requests, r => r.Contains("POST /api/user/1"));
                    // Only the second field changed, so the old password must still log in.
                    Assert.Contains("success", server.Send(HttpMethod.Post, "/api/login", null, "username", "alice", "password", "alice123"));

                    WhenShown<ChangeUserInfoForm>(form =>
                    {
                        All<TextBox>(form).First().Text = "n3w-pass";
                        Click(form, "确定");
                    });
                    Click(list, "修改密码");
                    Assert.Contains("success", server.Send(HttpMethod.Post, "/api/login", null, "username", "alice", "password", "n3w-pass"));

                    Vars.Instance.server = null;
                    Click(list, "修改密码");
                    Assert.Contains("服务器地址未设置", Messages);
                    // Reloading into a fresh Vars shows that the new password reached the config
                    // file and was not just held in memory.
                    Vars._Instance = new Vars();
                    Config.Load_config();
                    Assert.Equal("n3w-pass", Vars.Instance.Password);
                });
        }
    }
}
