/*
 * Builds frmMain in the test process without showing it and checks the layout from its resources:
 * Start inside panel1, the panel inside the client area and clear of the NA link, and both links
 * disabled at first.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Maupdate.Tests
{
    public class ViewTests
    {
        [Fact]
        public void FormIsLaidOutFromItsResources()
        {
            using (frmMain form = new frmMain())
            {
                Control panel = form.Controls["panel1"];
                Control start = panel.Controls["cmdStartMalody"];
                Assert.Equal("Start", start.Text);
                // Child bounds are relative to the panel, hence a rectangle at its origin.
                Assert.True(new Rectangle(Point.Empty, panel.Size).Contains(start.Bounds));
                Assert.True(form.ClientRectangle.Contains(panel.Bounds));
                Assert.False(form.Controls["cmdInstallvcred"].Enabled);
                Assert.False(form.Controls["cmdDownloadNA"].Enabled);
                Assert.False(panel.Bounds.IntersectsWith(form.Controls["cmdDownloadNA"].Bounds));
            }
        }
    }
}
