/*
 * Tests the container rules on two levels: bare ContainerBase and stack panels built in code, then
 * the SLend app started through Hosted, whose layout tree is walked by child index. The first two
 * tests check the order and contexts of children and how stack panels collapse on removal. The
 * last two check that Remove records where an item was and that Restore puts it back there, or
 * floats a window that has no recorded place.
 */
using System.Linq;
using ObveNor.Silverlight.Controls;
using Xunit;

namespace ObveNor.Tests
{
    /// <summary>The container rules: contexts, the stack panel's collapsing, Remove and Restore.</summary>
    public class ContainerTests
    {
        [Fact]
        public void ContainerKeepsItsChildrensContextsThroughAddInsertAndRemove()
        {
            var container = new ContainerBase();
            ControlBase a = new ControlBase(), b = new ControlBase(), c = new ControlBase(), added = new ControlBase();

            container.AddChild(a);
            container.AddChild(b);
            // InsertChild(1, c) puts c between a and b. The order is then a, c, b, and the item
            // added straight through Children.Add must get its context as well.
            container.InsertChild(1, c);
            container.Children.Add(added);

            Assert.Equal(new[] { a, c, b, added }, container.Children);
            Assert.All(container.Children, child => Assert.Same(container, child.ContainerContext));

            container.RemoveChild(c);
            Assert.Null(c.ContainerContext);
            // The record keeps the old container and c's slot, index 1; the flag is false because
            // b and added came after it.
            Assert.Same(container, c.PreviousContainerContext.ContainerContext);
            Assert.Equal(1, c.PreviousContainerContext.Index);
            Assert.False(c.PreviousContainerContext.WasLastItemInContainer);

            container.RemoveChild(added);
            // With c gone the order is a, b, added, so added was last.
            Assert.True(added.PreviousContainerContext.WasLastItemInContainer);
            // Removing a child that is no longer in the container throws.
            Assert.Throws<GARBEBEXControlException>(() => container.RemoveChild(added));
        }

        [Fact]
        public void StackPanelHandsALoneChildUpAndDropsAnEmptyPanel()
        {
            var layout = new GARBEBEXLayoutPanel();
            GARBEBEXStackPanel root = new GARBEBEXStackPanel(), inner = new GARBEBEXStackPanel(), last = new GARBEBEXStackPanel();
            ControlBase first = new ControlBase(), second = new ControlBase(), third = new ControlBase(), lone = new ControlBase();
            layout.AddChild(root);
            root.AddChild(first);
            root.AddChild(inner);
            root.AddChild(last);
            inner.AddChild(second);
            inner.AddChild(third);
            last.AddChild(lone);

            // inner is left holding only third, so it must hand third up into its own slot in root
            // and drop out, with its context cleared.
            inner.RemoveChild(second);
            Assert.Equal(new[] { first, third, last }, root.Children);
            Assert.Same(root, third.ContainerContext);
            Assert.Null(inner.ContainerContext);

            // An empty stack panel is dropped from its parent.
            last.RemoveChild(lone);
            Assert.Equal(new[] { first, third }, root.Children);

            root.RemoveChild(first);
            root.RemoveChild(third);
            Assert.Empty(root.Children);
            // root is emptied but stays under the layout panel, unlike inner and last.
            Assert.Same(layout, root.ContainerContext);
            Assert.Throws<GARBEBEXControlException>(() => root.RemoveChild(first));
        }

        [Fact]
        public void RemovedTabItemsAndWindowsAreRestoredToTheirOldSlots()
        {
            var app = Hosted.SLend();
            // The indices follow SLend's layout: the layout's first child is a stack panel; its
            // second child is a panel whose second child is a window and whose third is a tab
            // window with two tabs.
            var right = (GARBEBEXStackPanel)((GARBEBEXStackPanel)app.Layout.Children[0]).Children[1];
            var twoTabs = (GARBEBEXTabWindow)right.Children[2];
            var tab = twoTabs.Children[0];
            var window = (GARBEBEXTabWindow)right.Children[1];

            ((GARBEBEXTabItem)tab).Remove();
            window.Remove();
            // Run fails the test if the host prints "error:", so the tree command also checks that
            // the removals left nothing the host reports as an error.
            app.Run("tree");
            Assert.Single(twoTabs.Children);
            // right goes from three children to two.
            Assert.Equal(2, right.Children.Count);

            ((GARBEBEXTabItem)tab).Restore();
            window.Restore();
            app.Run("tree");
            Assert.Same(tab, twoTabs.Children[0]);
            Assert.Same(window, right.Children[1]);
            var tree = app.Print();
            // Beyond the Children lists, the host's printed tree must show the restored items in
            // their old order.
            Assert.True(tree.IndexOf("\"Tab Window 4\"") < tree.IndexOf("\"Tab Window 5\""));
        }

        [Fact]
        public void WindowWithoutAPreviousContainerIsRestoredFloatingInItsLayout()
        {
            var app = Hosted.SLend();
            var layout = app.Layout;
            var right = (GARBEBEXStackPanel)((GARBEBEXStackPanel)layout.Children[0]).Children[1];
            var window = (WindowBase)right.Children[1];

            window.Remove();
            // Clearing the record leaves the window with no slot to go back to, so Restore must
            // float it in the layout with dragging on.
            window.PreviousContainerContext = null;
            window.Restore();
            app.Run("tree");

            Assert.Same(layout, window.ContainerContext);
            Assert.Equal(WindowLayoutState.Floating, window.VisualState);
            Assert.True(window.DragEnabled);
            // A new window that was never added anywhere cannot be restored: Restore throws.
            Assert.Throws<GARBEBEXControlException>(() => new GARBEBEXWindow().Restore());
        }
    }
}
