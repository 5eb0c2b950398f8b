/*
 * Checks each hosted app right after start by searching its Tree text for key elements. The
 * menu-only app shows its File and Help menus and a 300×200 window; SLend shows its View menu,
 * Debug tab, Switch Theme button, debug log list and toolbar.
 */
using Xunit;

namespace ObveNor.Tests
{
    public class StartTests
    {
        [Fact]
        public void MenuOnlyShowsItsStripAndTheTestWindowWithTheMessages()
        {
            var app = Hosted.MenuOnly();

            Assert.Contains("TextBlock \"File\"", app.Tree);
            Assert.Contains("TextBlock \"Help\"", app.Tree);
            Assert.Contains("GARBEBEXWindow [Normal] 300×200", app.Tree);
        }

        [Fact]
        public void SLendShowsItsLayoutDebugViewAndToolbar()
        {
            var app = Hosted.SLend();

            Assert.Contains("TextBlock \"View\"", app.Tree);
            Assert.Contains("GARBEBEXTabItem #Debug \"Debug\"", app.Tree);
            Assert.Contains("Button \"Switch Theme\"", app.Tree);
            Assert.Contains("ListBox #lbDebugLog", app.Tree);
            Assert.Contains("GARBEBEXToolBar #toolbar1", app.Tree);
        }
    }
}
