/*
 * Drives the MenuOnly sample through the host's commands, as Hosted gives them, and reads the
 * result from the visual tree. Open lists the menus on screen and Messages lists the texts in the
 * app's single list box. Each test starts its own app, so no state carries over between them. The
 * waits in the commands check timing: how long a submenu stays open after the pointer leaves, and
 * how long a message stays in the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ObveNor.Silverlight.Controls;
using ObveNor.Silverlight.Controls.Commanding;
using Xunit;

namespace ObveNor.Tests
{
    /// <summary>Each menu job of MenuOnly, run from its start through the host's routine.</summary>
    public class MenuOnlyTests
    {
        /// <summary>
        /// The message the File menu's New item adds to the list.
        /// </summary>
        private const string New = "MenuItem 'New' was selected using a MenuItem level event handler.";

        /// <summary>The titles of the menus on screen, in tree order.</summary>
        private static string[] Open(Hosted app)
        {
            return app.All<Menu>().Select(m => m.Title).ToArray();
        }

        private static string[] Messages(Hosted app)
        {
            return Hosted.Walk(app.All<ListBox>().Single()).OfType<TextBlock>().Select(t => t.Text).ToArray();
        }

        [Fact]
        public void TitlesOpenSwitchAndCloseMenus()
        {
            var app = Hosted.MenuOnly();

            app.Run("click File");
            Assert.Contains("MenuItem \"New\"", app.Print());
            app.Run("enter Edit");
            Assert.Equal(new[] { "Edit" }, Open(app));
            // Only one menu is open at a time: after Help and then Edit are clicked, Edit alone is
            // open.
            app.Run("click Help", "click Edit");
            Assert.Equal(new[] { "Edit" }, Open(app));
            // While a menu is open there is exactly one Button, a cover in the layout's Grid, and
            // clicking it closes every menu.
            var cover = app.All<Button>().Single();
            Assert.Same(app.Layout.FindElement<Grid>(), VisualTreeHelper.GetParent(cover));
            app.Run("click " + app.At(cover));
            Assert.Empty(Open(app));
            Assert.DoesNotContain("no-hit", app.Print());
            app.Run("click Help");
            Assert.Equal(new[] { "Help" }, Open(app));
            // Clicking the title wrapper closes the open menu and takes the cover away as well.
            app.Run("click LUCALUCAMenuStripTitleWrapper");
            Assert.Empty(Open(app));
            Assert.Empty(app.All<Button>());
        }

        [Fact]
        public void SubmenuOpensBesideItsItemAndClosesWhenThePointerLeavesIt()
        {
            var app = Hosted.MenuOnly();

            app.Run("click File", "enter Recent");
            var recent = app.Find<MenuItem>("Recent");
            var at = recent.GetPosition(app.Application.RootVisual);
            // The submenu opens at the item's right edge, less 3, and level with the item's top.
            Assert.Equal(new Point(at.X + recent.ActualWidth - 3, at.Y), recent.SubMenu.GetPosition(app.Application.RootVisual));
            app.Run("leave Recent", "wait 0.1");
            // 0.1 s after the pointer leaves, the submenu is still open; by 0.5 s it has closed.
            Assert.Equal(new[] { "File", "Recent" }, Open(app));
            app.Run("wait 0.4");
            Assert.Equal(new[] { "File" }, Open(app));
            app.Run("enter Recent", "enter \"First Project\"", "wait 0.5");
            // With the pointer on one of the submenu's items, the submenu stays open past the
            // delay.
            Assert.Equal(new[] { "File", "Recent" }, Open(app));
            app.Run("enter Open");
            // Entering a sibling item closes the open submenu without waiting.
            Assert.Equal(new[] { "File" }, Open(app));
        }

        [Fact]
        public void ComingBackToTheItemKeepsItsSubmenuOpen()
        {
            var app = Hosted.MenuOnly();

            // Entering again before the delay ends keeps the submenu from closing.
            app.Run("click File", "enter Recent", "leave Recent", "enter Recent", "wait 0.5");
            Assert.Equal(new[] { "File", "Recent" }, Open(app));
            app.Run("leave Recent", "wait 0.5");
            Assert.Equal(new[] { "File" }, Open(app));
        }

        [Fact]
        public void EachMenuAnswersASelectionItsOwnWayAndCloses()
        {
            var app = Hosted.MenuOnly();

            // New, Cut and Contents are each answered a different way: through an item event, a
            // menu event and a menu command binding. Each adds its message, and the menus close
            // afterwards.
            app.Run("click File", "click New", "click Edit", "click Cut", "click Help", "click Contents");

            Assert.Equal(new[]
            {
                New,
                "MenuItem 'Cut' was selected using a Menu level event handler.",
                "MenuItem 'Contents' was selected using a Menu Command Binding.",
            }, Messages(app));
            Assert.Empty(Open(app));
            Assert.Empty(app.All<Button>());
        }

        [Fact]
        public void AMessageLeavesTheListAboutFourSecondsAfterItCame()
        {
            var app = Hosted.MenuOnly();

            app.Run("click File", "click New", "wait 3");
            Assert.Equal(new[] { New }, Messages(app));
            // The message is still there after 3 s and gone after 5 s in all.
            app.Run("wait 2");
            Assert.Empty(Messages(app));
        }

        [Fact]
        public void AboutOpensTheStudioPageInANewWindowWithoutAMessage()
        {
            var app = Hosted.MenuOnly();

            var output = app.Run("click Help", "click \"About GARBEBEX Studios\"");

            // The whole output must be the host's navigate line and nothing more.
            Assert.Equal("browser: navigate http://www.studio.example/ target _blank", output.Trim());
            Assert.Empty(Messages(app));
        }

        [Fact]
        public void ToggleWindowRemovesTheTestWindowAndRestoresItWhereItWas()
        {
            var app = Hosted.MenuOnly();
            var window = app.All<GARBEBEXWindow>().Single();
            var parent = VisualTreeHelper.GetParent(window);

            // Each Toggle Window click flips the window between removed and restored.
            app.Run("click Help", "click \"Toggle Window\"");
            Assert.DoesNotContain("GARBEBEXWindow", app.Print());
            app.Run("click Help", "click \"Toggle Window\"");

            // The restored window comes back with its old state and size, under the same parent.
            Assert.Contains("GARBEBEXWindow [Normal] 300×200", app.Print());
            Assert.Same(parent, VisualTreeHelper.GetParent(window));
        }

        [Fact]
        public void ASubmenuItemAndASeparatorSelectNothing()
        {
            var app = Hosted.MenuOnly();
            var fired = new List<string>();
            app.Run("click File");
            var recent = app.Find<MenuItem>("Recent");
            var file = (Menu)recent.ParentMenuElement;
            recent.Selected += (s, e) => fired.Add("item event");
            recent.Command = new CommandBinding<MenuItem>(m => fired.Add("item command"));
            file.MenuItemSelected += (s, e) => fired.Add("menu event");
            file.Command = new CommandBinding<MenuItem>(m => fired.Add("menu command"));

            // Clicking an item that has a submenu fires no event or command, and both menus stay
            // open.
            app.Run("click Recent");
            Assert.Empty(fired);
            Assert.Equal(new[] { "File", "Recent" }, Open(app));

            app.Run("click LUCALUCAMenuStripTitleWrapper", "click Help");
            var separator = app.All<MenuItemSeparator>().Single();
            // The separator draws a Border 1 high with a background as its first visual child.
            var line = (Border)VisualTreeHelper.GetChild(separator, 0);
            Assert.Equal(1, line.Height);
            Assert.NotNull(line.Background);
            // Clicking the separator keeps Help open and adds no message.
            app.Run("click " + app.At(separator));
            Assert.Equal(new[] { "Help" }, Open(app));
            Assert.Empty(Messages(app));
        }

        [Fact]
        public void TheItemsEventThenItsCommandThenTheMenusEventThenTheMenusCommandFire()
        {
            var app = Hosted.MenuOnly();
            var fired = new List<string>();
            app.Run("click Edit");
            var cut = app.Find<MenuItem>("Cut");
            var edit = (Menu)cut.ParentMenuElement;
            cut.Selected += (s, e) => fired.Add("item event");
            cut.Command = new CommandBinding<MenuItem>(m => fired.Add("item command " + m.Text));
            edit.MenuItemSelected += (s, e) => fired.Add("menu event " + e.SelectedMenuItem.Text);
            edit.Command = new CommandBinding<MenuItem>(m => fired.Add("menu command " + m.Text));

            app.Run("click Cut");

            // For one click the order is: the item's event, the item's command, the menu's event,
            // then the menu's command, all given the Cut item.
            Assert.Equal(new[] { "item event", "item command Cut", "menu event Cut", "menu command Cut" }, fired);
        }

        [Fact]
        public void EachTitleOpensTheMenuAtItsIndexAmongTheStripsMenus()
        {
            var app = Hosted.MenuOnly();
            var strip = new GARBEBEXMenuStrip();
            // A loose MenuItem comes first, yet the title One must open Children[1]: a title's
            // index counts only Menu children, so the loose item does not shift it.
            strip.Children.Add(new MenuItem { Text = "Loose" });
            strip.Children.Add(new Menu { Title = "One", Children = { new MenuItem { Text = "1a" } } });
            strip.Children.Add(new Menu { Title = "Two", Children = { new MenuItem { Text = "2a" } } });
            app.Layout.GARBEBEXMenuStripContext = strip;
            app.Print();

            app.Run("click One");
            Assert.Same(strip.Children[1], app.All<Menu>().Single());
            app.Run("enter Two");
            Assert.Same(strip.Children[2], app.All<Menu>().Single());
        }
    }
}
