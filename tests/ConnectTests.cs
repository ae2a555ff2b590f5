using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AxMSTSCLib;
using norsanor.Froms;
using Xunit;
using static norsanor.Tests.Ui;

namespace norsanor.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own mstsc log and starts
    /// without .rdp files.
    /// </summary>
    public class ConnectTests : IDisposable
    {
        /// <summary>
        /// VM ids from the seed data: alice's two VMs, then bob's only one.
        /// </summary>
        private const string Win10 = "6f1c2a3e-1b2c-4d5e-8f90-a1b2c3d4e5f6";
        private const string Win11 = "7a2b3c4d-5e6f-4a1b-9c2d-3e4f5a6b7c8d";
        private const string Bob = "8b3c4d5e-6f7a-4b2c-8d3e-4f5a6b7c8d9e";
        private readonly string mstscLog = Path.GetTempFileName();

        public ConnectTests()
        {
            // The stand-in mstsc.exe (first on PATH) writes what it was handed here.
            Environment.SetEnvironmentVariable("MSTSC_LOG", mstscLog);
            // Removes files left by earlier runs so that File.Exists in Launched can only see a
            // file this test wrote.
            foreach (string uuid in new[] { Win10, Win11, Bob })
                File.Delete(RdpFile(uuid));
        }

        public void Dispose()
        {
            File.Delete(mstscLog);
        }

        private static string RdpFile(string uuid)
        {
            return Path.Combine(Path.GetTempPath(), uuid + ".rdp");
        }

        /// <summary>A copy of stubs/seed.json with one text replaced.</summary>
        private static string Seed(string text, string replacement)
        {
            string seed = Path.GetTempFileName();
            // Replace changes every occurrence, so the text must match the seed exactly, including
            // the JSON quotes.
            File.WriteAllText(seed, File.ReadAllText(Path.Combine(ApiServer.Root, "stubs", "seed.json")).Replace(text, replacement));
            return seed;
        }

        /// <summary>
        /// Waits for mstsc to be started on the VM's .rdp file and to read it whole (test.sh puts a
        /// space in the temp folder's path), and returns the file.
        /// </summary>
        private string Launched(string uuid)
        {
            // The log must hold the command line followed by the file's current contents. A
            // rewritten file therefore has to be read again before this passes.
            WaitUntil(() => File.Exists(RdpFile(uuid)) && File.ReadAllText(mstscLog).Contains("mstsc.exe " + RdpFile(uuid) + " /admin\n" + File.ReadAllText(RdpFile(uuid))));
            return File.ReadAllText(RdpFile(uuid));
        }

        [Fact]
        public void RdpWritesTheVmAddressAndStartsMstscButNotForAStoppedVm()
        {
            using (var server = new ApiServer())
                Run(server, () =>
                {
                    Vmlist list = LogIn("alice", "alice123", 2);
                    Click(Card(list, "alice-win10"), "RDP连接");
                    Assert.Contains("full address:s:127.0.0.11", Launched(Win10));

                    MenuClick(Card(list, "alice-win11"), "RDP连接");
                    // For a stopped VM the network address is never requested and no .rdp file is
                    // written.
                    WaitUntil(() => Messages.Contains("虚拟机未启动，无法连接stopped"));
                    Assert.False(server.Got("/api/vm/" + Win11 + "/network"));
                    Assert.False(File.Exists(RdpFile(Win11)));
                });
        }

        [Fact]
        public void ConsoleConnectsToTheApiHostOnPort2179WithTheVmId()
        {
            using (var server = new ApiServer())
                Run(server, () =>
                {
                    Vars.Instance.preferred_connection = "console";
                    Vmlist list = LogIn("alice", "alice123", 2);
                    Click(Card(list, "alice-win10"), "RDP连接");
                    // Console mode connects to the API host, not to the VM address. The VM id
                    // travels in pcb, with EnhancedMode=1 while enhance_mode is on.
                    string rdp = Launched(Win10);
                    Assert.Contains("full address:s:127.0.0.1\r\n", rdp);
                    Assert.Contains("pcb:s:" + Win10 + ";EnhancedMode=1\r\n", rdp);
                    Assert.Contains("server port:i:2179", rdp);
                    Assert.Contains("username:s:console", rdp);

                    // Cleared so that only the second launch can satisfy Launched.
                    File.WriteAllText(mstscLog, "");
                    Vars.Instance.enhance_mode = false;
                    MenuClick(Card(list, "alice-win10"), "控制台连接");
                    Assert.Contains("pcb:s:" + Win10 + "\r\n", Launched(Win10));
                });
        }

        [Fact]
        public void EmbeddedRdpHostsTheControlFollowsResizesAndClosesOnDisconnect()
        {
            using (var server = new ApiServer())
                Run(server, () =>
                {
                    Vars.Instance.rdp_tool = "axrdp";
                    Vmlist list = LogIn("alice", "alice123", 2);
                    Click(Card(list, "alice-win10"), "RDP连接");
                    WaitUntil(() => Open<Rdp>() != null);
                    Rdp rdp = Open<Rdp>();
                    var control = All<AxMsRdpClient2NotSafeForScripting>(rdp).Single();
                    Assert.Equal("127.0.0.11", control.Server);
                    Assert.Equal("alice", control.UserName);
                    Assert.Equal(1, control.Connected);

                    rdp.Size = new System.Drawing.Size(700, 500);
                    // The remote desktop size has to follow the form's client area after a resize.
                    WaitUntil(() => control.DesktopWidth == rdp.ClientSize.Width && control.DesktopHeight == rdp.ClientSize.Height);

                    // The event can't be raised from outside the wrapper, so its private backing
                    // field is read by name. Renaming that field breaks this test.
                    var disconnected = (IMsTscAxEvents_OnDisconnectedEventHandler)typeof(AxMsRdpClient2NotSafeForScripting)
                        .GetField("OnDisconnected", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .GetValue(control);
                    disconnected(control, new IMsTscAxEvents_OnDisconnectedEvent(2));
                    Assert.True(rdp.IsDisposed || !rdp.Visible);
                });
        }

        [Fact]
        public void AutostartConnectsTheOnlyVmWithoutAClick()
        {
            using (var server = new ApiServer())
                Run(server, () =>
                {
                    Vars.Instance.autostart = true;
                    LogIn("bob", "bob123", 1);
                    // With autostart and a single VM the connection starts right after login,
                    // without a click.
                    Assert.Contains("full address:s:127.0.0.13", Launched(Bob));
                });

            // With an empty address list the automatic connection must fail with a message and
            // leave refresh usable.
            string seed = Seed("[\"127.0.0.13\"]", "[]");
            using (var server = new ApiServer(seed))
                Run(server, () =>
                {
                    Vars.Instance.autostart = true;
                    Vmlist list = LogIn("bob", "bob123", 1);
                    Assert.Contains(Messages, m => m.StartsWith("连接虚拟机失败"));
                    Assert.True(Find<Button>(list, "刷新").Enabled);
                });
            File.Delete(seed);
        }

        [Fact]
        public void AnotherBackendOffersOnlyRdp()
        {
            // On another backend the console option disappears from the menu and is disabled in
            // the settings, even though it is preferred.
            string seed = Seed("\"hyperv\"", "\"proxmox\"");
            using (var server = new ApiServer(seed))
                Run(server, () =>
                {
                    Vars.Instance.preferred_connection = "console";
                    Vmlist list = LogIn("alice", "alice123", 2);
                    VmCard card = Card(list, "alice-win10");
                    Assert.DoesNotContain("控制台连接", card.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
                    Click(card, "连接");
                    Assert.Contains("full address:s:127.0.0.11", Launched(Win10));
                    using (var setting = new Setting())
                        Assert.False(All<RadioButton>(setting).Single(r => r.Text.StartsWith("控制台连接")).Enabled);
                });
            File.Delete(seed);
        }
    }
}
