/*
 * Drives the SLend app through its View menu, buttons, timer and drag handles, then checks the
 * resulting control tree. It reads the tree either through typed properties of the layout panels
 * or through the text dumps that Print and Tree return. xUnit builds a new class instance for each
 * test, so each test gets its own Hosted app, and clicks or waits in one test do not carry into
 * another. RootPanel and RightPanel look up fixed child positions in the live tree on every read,
 * so they follow whatever the test has just changed.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using ObveNor.Silverlight.Controls;
using Xunit;

namespace ObveNor.Tests
{
    /// <summary>SLend's main page and Debug panel, from the app's start (MEF composition included).</summary>
    public class SLendTests
    {
        /// <summary>
        /// Created by the field initializer, so every Fact starts from the app's just-started
        /// state.
        /// </summary>
        private readonly Hosted _app = Hosted.SLend();

        private GARBEBEXLayoutPanel Layout { get { return _app.Layout; } }
        /// <summary>
        /// Assumes the layout's first child is the root stack panel; the cast throws if a test has
        /// put something else there.
        /// </summary>
        private GARBEBEXStackPanel RootPanel { get { return (GARBEBEXStackPanel)Layout.Children[0]; } }
        /// <summary>
        /// The second child of the root panel; at startup the Debug tab window is its child at
        /// index 0.
        /// </summary>
        private GARBEBEXStackPanel RightPanel { get { return (GARBEBEXStackPanel)RootPanel.Children[1]; } }

        private void ChooseFromViewMenu(string text)
        {
            // The View menu is opened first because its items are reached through the menu strip
            // context only after the click.
            _app.Run("click View");
            var menu = (Menu)Layout.GARBEBEXMenuStripContext.Children[0];
            // Single throws if no item or more than one carries the given text.
            _app.Do("click", menu.Children.OfType<MenuItem>().Single(i => i.Text == text));
        }

        [Fact]
        public void DebugMenuRemovesTheDebugTabAndBringsItBackAtItsWindowsPlace()
        {
            // Captured before the toggle so the test can show that the restored window is a new
            // object, not the removed one put back.
            var debugWindow = RightPanel.Children[0];

            ChooseFromViewMenu("Debug");
            Assert.DoesNotContain("#Debug", _app.Print());
            Assert.DoesNotContain(debugWindow, RightPanel.Children);

            // Choosing the same item again toggles back: a fresh tab window holding only a Debug
            // tab goes in at index 0, and the right panel is back to 3 children.
            ChooseFromViewMenu("Debug");
            var restored = (GARBEBEXTabWindow)RightPanel.Children[0];
            Assert.NotSame(debugWindow, restored);
            Assert.Equal("Debug", ((GARBEBEXTabItem)restored.Children.Single()).Name);
            Assert.Equal(3, RightPanel.Children.Count);
            Assert.Contains("GARBEBEXTabItem #Debug \"Debug\" [Checked]", _app.Print());
        }

        [Fact]
        public void ToolbarMenuRemovesAndRestoresToolbar1()
        {
            ChooseFromViewMenu("Toolbar");
            Assert.DoesNotContain("#toolbar1", _app.Print());

            ChooseFromViewMenu("Toolbar");
            Assert.Contains("GARBEBEXToolBar #toolbar1 [Normal] 60×185", _app.Print());
        }

        [Fact]
        public void TimerTextTicksEverySecondThenFinishes()
        {
            // The waits add up: at 1.5 s the text shows Tick: 0, at 2.5 s Tick: 1, and by 11 s in
            // total it reads Finished.
            _app.Run("wait 1.5");
            Assert.Contains("TextBlock #tbTimer \"Tick: 0\"", _app.Print());
            _app.Run("wait 1");
            Assert.Contains("TextBlock #tbTimer \"Tick: 1\"", _app.Print());
            _app.Run("wait 8.5");
            Assert.Contains("TextBlock #tbTimer \"Finished\"", _app.Print());

            // Hooks the view model behind the timer text after it has finished; zero notifications
            // in a further 1.5 s show the finished timer raises no more changes.
            var viewModel = (System.ComponentModel.INotifyPropertyChanged)_app.Find<TextBlock>("tbTimer").DataContext;
            var changes = 0;
            viewModel.PropertyChanged += (s, e) => changes++;
            _app.Run("wait 1.5");
            Assert.Equal(0, changes);
        }

        [Fact]
        public void DebugListShowsTheLogAsItGrows()
        {
            // Clearing the log first proves that the Tree Dump entry checked below comes from the
            // click and not from startup.
            Logger.Clear();
            Assert.DoesNotContain("Tree Dump", _app.Print());

            _app.Run("click Switch Orientation");

            Assert.Contains("TextBlock \"Tree Dump: RebuildGridLayout\"", _app.Print());
            // Checked in the Tree text; the logged line names the layout panel with its 3
            // children.
            Assert.Contains("TextBlock \"GARBEBEXLayoutPanel (Parent: undefined) (Children: 3)\"", _app.Tree);
        }

        [Fact]
        public void SwitchThemeAlternatesLightAndDark()
        {
            _app.Run("click Switch Theme");
            // The first click gives ExpressionLight and the second ExpressionDark, so each click
            // alternates the theme URI.
            Assert.Equal("/System.Windows.Controls.Theming.ExpressionLight;component/Theme.xaml", Layout.LiquidThemeUri.OriginalString);

            _app.Run("click Switch Theme");
            Assert.Equal("/System.Windows.Controls.Theming.ExpressionDark;component/Theme.xaml", Layout.LiquidThemeUri.OriginalString);
        }

        [Fact]
        public void SwitchOrientationFlipsEveryStackPanelAndRebuildsItsGrid()
        {
            // One click turns each panel: the root becomes Vertical and the nested right panel
            // becomes Horizontal, instead of both being set to one orientation.
            _app.Run("click Switch Orientation");

            Assert.Equal(GARBEBEXStackPanelOrientation.Vertical, RootPanel.Orientation);
            Assert.Equal(GARBEBEXStackPanelOrientation.Horizontal, RightPanel.Orientation);
            // A stack panel's first visual child is the grid it lays its children in; once
            // vertical it has two rows, no columns, and a single splitter 4 high.
            var grid = (Grid)System.Windows.Media.VisualTreeHelper.GetChild(RootPanel, 0);
            Assert.Equal(2, grid.RowDefinitions.Count);
            Assert.Empty(grid.ColumnDefinitions);
            Assert.Equal(4, grid.Children.OfType<GridSplitter>().Single().Height);
        }

        [Fact]
        public void DropTargetsButtonFlipsItsCaptionAndPaintsTheZonesOfADrag()
        {
            var window = Layout.Children.OfType<GARBEBEXWindow>().Single();

            // With drop targets hidden, a drag still builds the zone layer, but every hot spot's
            // brush has alpha 0.
            _app.Do("down", window.DragHandle);
            Assert.All(Zones(), z => Assert.Equal(0, z.Color.A));
            _app.Do("up", window.DragHandle);

            _app.Run("click Show Drop Targets");
            Assert.Contains("Button \"Hide Drop Targets\"", _app.Print());
            _app.Do("down", window.DragHandle);
            // After Show Drop Targets, every hot spot is painted with alpha 150 and RGB 200, 200,
            // 200, and the button caption has flipped.
            Assert.All(Zones(), z => Assert.Equal(new byte[] { 150, 200, 200, 200 }, new[] { z.Color.A, z.Color.R, z.Color.G, z.Color.B }));
            _app.Do("up", window.DragHandle);

            _app.Run("click Hide Drop Targets");
            Assert.Contains("Button \"Show Drop Targets\"", _app.Print());
        }

        /// <summary>The hot spots on the drop-zone layer: each zone's grid that has a background.</summary>
        private System.Collections.Generic.List<System.Windows.Media.SolidColorBrush> Zones()
        {
            // Expects exactly one canvas among the root visual's children; each zone is a grid on
            // it, and the grids inside a zone are its hot spots.
            var canvas = Layout.RootVisual.Children.OfType<Canvas>().Single();
            // The cast assumes each hot spot's Background is a SolidColorBrush.
            var zones = canvas.Children.OfType<Grid>().SelectMany(z => z.Children.OfType<Grid>())
                .Select(h => (System.Windows.Media.SolidColorBrush)h.Background).ToList();
            // Ensures that the Assert.All calls made over this list are not passing on an empty
            // list.
            Assert.NotEmpty(zones);
            return zones;
        }

        [Fact]
        public void AddWindowAddsNumberedFloatingTabWindows()
        {
            _app.Run("click Add Window");
            // At this point the added window is the only tab window placed directly on the layout,
            // so Single finds it.
            var first = Layout.Children.OfType<GARBEBEXTabWindow>().Single();
            var title = ((GARBEBEXTabItem)first.Children.Single()).Title;
            // The number is parsed from the part of the title after the prefix; for example, Tab
            // Window 6 gives 6. The test requires only 6 or more, then expects the next window to
            // be numbered one higher.
            var number = int.Parse(title.Substring("Tab Window ".Length));
            Assert.True(number >= 6);

            _app.Run("click Add Window");

            var tree = _app.Print();
            Assert.Contains("GARBEBEXTabWindow [Normal]", tree);
            // The first window's content text stays in the tree, while the second window's tab
            // carries number + 1 and is checked.
            Assert.Contains("TextBlock \"Content " + number + "\"", tree);
            Assert.Contains("GARBEBEXTabItem \"Tab Window " + (number + 1) + "\" [Checked]", tree);
        }

        [Fact]
        public void ChangeToolbarOrientationFlipsToolbar1AndItsSize()
        {
            _app.Run("click Change toolbar orientation");
            // The toolbar's size swaps from 60×185 to 185×60, and its separator becomes 1×55.
            Assert.Contains("GARBEBEXToolBar #toolbar1 [Normal] 185×60", _app.Print());
            Assert.Contains("GARBEBEXToolBarSeparator 1×55", _app.Tree);

            _app.Run("click Change toolbar orientation");
            Assert.Contains("GARBEBEXToolBar #toolbar1 [Normal] 60×185", _app.Print());
        }

        [Fact]
        public void CloseButtonsCloseTheWindowsHoldingThem()
        {
            var debugWindow = RightPanel.Children[0];
            // The first Close button shown belongs to the Debug window; once it is clicked, that
            // window is gone from the right panel and has no container context.
            _app.Run("click Close");
            Assert.DoesNotContain(debugWindow, RightPanel.Children);
            Assert.Null(debugWindow.ContainerContext);

            // Close Window leaves no GARBEBEXWindow on the layout, and its own button leaves the
            // tree along with it.
            _app.Run("click Close Window");
            Assert.Empty(Layout.Children.OfType<GARBEBEXWindow>());
            Assert.DoesNotContain("Close Window", _app.Print());
        }
    }
}
