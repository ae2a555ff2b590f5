using System.Drawing;
using System.Linq;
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
                    Assert.NotEqual(running.Location, stopped.Location);
                    var texts = All<Label>(running).Select(l => l.Text).ToList();
                    Assert.Contains("UUID: 6f1c2a3e...e5f6", texts);
                    Assert.Equal("状态: 运行中", Status(running));
                    Assert.Equal(Color.Green, All<Label>(running).First(l => l.Text == "状态: 运行中").ForeColor);
                    Assert.Equal("状态: 已关机", Status(stopped));
                });
        }
    }
}
