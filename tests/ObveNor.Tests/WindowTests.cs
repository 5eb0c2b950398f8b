/*
 * Exercises window handling in the SLend and menu-only apps through simulated pointer input:
 * dragging, resizing, dropping on the zones a drag shows, swapping and detaching tabs, and
 * removing and restoring windows. Drag and DropOn press a handle, move the pointer and release;
 * DropOn releases over the hot spot of a zone picked by a predicate. Zones finds those hot spots
 * by reading UIElement's private MouseLeftButtonUp field through reflection and keeping the
 * elements whose handler targets a drop zone. Root, Right and Floating are read from the live tree
 * each time, so they follow changes to the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ObveNor.Silverlight.Controls;
using Xunit;

namespace ObveNor.Tests
{
    /// <summary>Dragging, resizing, docking, tabs, the toolbar and restoring, from the apps' start.</summary>
    public class WindowTests
    {
        private readonly Hosted _app = Hosted.SLend();

        private GARBEBEXLayoutPanel Layout { get { return _app.Layout; } }
        private GARBEBEXStackPanel Root { get { return (GARBEBEXStackPanel)Layout.Children[0]; } }
        private GARBEBEXStackPanel Right { get { return (GARBEBEXStackPanel)Root.Children[1]; } }
        /// <summary>
        /// Throws unless exactly one GARBEBEXWindow sits directly on the layout.
        /// </summary>
        private GARBEBEXWindow Floating { get { return Layout.Children.OfType<GARBEBEXWindow>().Single(); } }

        private void Drag(FrameworkElement handle, double x, double y)
        {
            _app.Do("down", handle);
            // The offsets go into the script as text, so 40 and 40 become move 40 40; the tests
            // read them as the pointer's travel from where it was pressed.
            _app.Run("move " + x + " " + y);
            _app.Do("up", handle);
        }

        /// <summary>The zones a drag shows, each with the hot spot that hands a release on to it.</summary>
        private List<Tuple<GARBEBEXDropZoneBase, UIElement>> Zones()
        {
            // Reads the private MouseLeftButtonUp field to get the handler each element carries;
            // if no such field exists, handlers is null and the GetValue call below throws.
            var handlers = typeof(UIElement).GetField("MouseLeftButtonUp", BindingFlags.NonPublic | BindingFlags.Instance);
            // With no canvas layer on the root visual, an empty list is returned instead of an
            // error, which lets tests assert that no zones are showing.
            var layer = Layout.RootVisual.Children.OfType<Canvas>().SingleOrDefault();
            if (layer == null) return new List<Tuple<GARBEBEXDropZoneBase, UIElement>>();
            // Walks every element under the layer and keeps those whose handler's Target is a drop
            // zone, pairing that zone with the element that receives the release.
            return Hosted.Walk(layer).OfType<UIElement>().Select(e => new { e, handler = handlers.GetValue(e) as Delegate })
                .Where(x => x.handler != null && x.handler.Target is GARBEBEXDropZoneBase)
                .Select(x => Tuple.Create((GARBEBEXDropZoneBase)x.handler.Target, x.e)).ToList();
        }

        private void DropOn(FrameworkElement handle, Func<GARBEBEXDropZoneBase, bool> which)
        {
            _app.Do("down", handle);
            // A move to 500,400 comes before the release so that the drag is under way; the
            // release then goes to the chosen zone's hot spot, and First throws if no zone
            // matches.
            _app.Run("move 500 400");
            _app.Do("up", Zones().First(z => which(z.Item1)).Item2);
            _app.Run("tree");
        }

        [Fact]
        public void DraggingAFloatingWindowMovesItByThePointersTravelAndBringsItToTheFront()
        {
            var toolbar = _app.Find<GARBEBEXToolBar>("toolbar1");
            // The toolbar is dragged first so it is on top; the later drag of the floating window
            // must then raise that window above the toolbar.
            Drag(toolbar.DragHandle, 10, 10);
            Assert.True(Canvas.GetZIndex(toolbar) > Canvas.GetZIndex(Floating));

            Drag(Floating.DragHandle, 40, 40);

            // Lands at 40,40, the pointer's travel, and the 200×120 size is unchanged by the move.
            Assert.Contains("GARBEBEXWindow [Normal] at 40,40 200×120", _app.Print());
            Assert.True(Canvas.GetZIndex(Floating) > Canvas.GetZIndex(toolbar));
            var docked = (WindowBase)Root.Children[0];
            // A docked window does not move when dragged: after a 50,50 move it is still at the
            // root panel's origin.
            Drag(docked.DragHandle, 50, 50);
            Assert.Equal(new Point(), docked.TransformToVisual(Root).Transform(new Point()));
        }

        [Fact]
        public void ResizersFollowThePointerNoSmallerThan50()
        {
            var app = Hosted.MenuOnly();
            // The menu-only app's window is taken from the static PersistentControlRegistry;
            // Single requires exactly one GARBEBEXWindow there at this point.
            var window = (GARBEBEXWindow)GARBEBEXLayoutPanel.PersistentControlRegistry.Single(c => c is GARBEBEXWindow);
            Action<FrameworkElement, string> drag = (resizer, to) =>
            {
                app.Do("down", resizer);
                app.Run("move " + to);
                app.Do("up", resizer);
            };

            // The right and bottom edges end 2 past the pointer, so the width becomes 150 + 2 =
            // 152, while the height of 30 + 2 = 32 is held at the 50 minimum.
            drag(window.WidthResizerRight, "150 10");
            drag(window.HeightResizerBottom, "10 30");
            Assert.Contains("GARBEBEXWindow [Normal] 152×50", app.Print());

            // Left and top move the origin and keep the far edges fixed: 152 + 20 = 172 wide at x
            // -20, and 50 + 10 = 60 high at y -10.
            drag(window.WidthResizerLeft, "-20 0");
            drag(window.HeightResizerTop, "0 -10");
            Assert.Contains("GARBEBEXWindow [Normal] at -20,-10 172×60", app.Print());

            // Bottom-right moves both far edges: 180 - (-20) + 2 = 202 wide and 100 - (-10) + 2 =
            // 112 high.
            drag(window.ResizerBottomRight, "180 100");
            Assert.Contains("GARBEBEXWindow [Normal] at -20,-10 202×112", app.Print());

            // Pulling left and top past the opposite edges clamps both sizes at 50 and keeps the
            // far edges: a right edge at 182 gives x 132, and a bottom edge at 102 gives y 52.
            drag(window.WidthResizerLeft, "400 0");
            drag(window.HeightResizerTop, "0 400");
            Assert.Contains("GARBEBEXWindow [Normal] at 132,52 50×50", app.Print());
        }

        [Fact]
        public void ADockedWindowsResizerDoesNothingAndLeavesDraggingWorking()
        {
            var docked = (WindowBase)Root.Children[0];
            // Pressing and moving a docked window's resizer must leave its Width unset (NaN), and
            // the floating window's drag that follows must still work.
            _app.Do("down", docked.WidthResizerRight);
            _app.Run("move 100 100");
            _app.Do("up", docked.WidthResizerRight);

            Drag(Floating.DragHandle, 70, 60);

            Assert.Contains("GARBEBEXWindow [Normal] at 70,60 200×120", _app.Print());
            Assert.True(double.IsNaN(docked.Width));
        }

        [Fact]
        public void ZonesShowOnlyWhileAWindowIsDraggedAndAReleaseOffThemOnlyMovesIt()
        {
            _app.Do("down", Floating.DragHandle);
            _app.Run("move 60 70");
            var zones = Zones();
            // In the middle of the drag, there are zones whose Source is the root panel and zones
            // whose Source is the right panel.
            Assert.Contains(zones, z => z.Item1.Source == Root);
            Assert.Contains(zones, z => z.Item1.Source == Right);

            // A release on the drag handle instead of a hot spot clears every zone and leaves the
            // window floating at 60,70.
            _app.Do("up", Floating.DragHandle);

            Assert.Empty(Zones());
            Assert.Contains(Floating, Layout.Children);
            Assert.Contains("GARBEBEXWindow [Normal] at 60,70 200×120", _app.Print());
        }

        [Fact]
        public void AWholePanelEdgeSplitsTheRootPanelAndDocksTheWindow()
        {
            var window = Floating;
            var oldRoot = Root;

            // With the whole-panel top edge, the root turns vertical with the window first and the
            // old root panel, nested whole, second; the docked window loses dragging and its fixed
            // width.
            DropOn(window.DragHandle, z => z.DropZoneAction == "split" && ((EdgeDockingDropZone)z).InsertType == InsertType.Top);

            Assert.Equal(GARBEBEXStackPanelOrientation.Vertical, Root.Orientation);
            Assert.Equal(new ControlBase[] { window, oldRoot }, Root.Children);
            Assert.Equal(WindowLayoutState.Docked, window.VisualState);
            Assert.False(window.DragEnabled);
            Assert.True(double.IsNaN(window.Width));
            Assert.Equal(new Point(), window.TransformToVisual(Root).Transform(new Point()));
        }

        [Fact]
        public void AWholePanelEdgeOfARootWithOneChildTurnsItToThatEdge()
        {
            var window = Floating;
            // Removes windows until the root holds one child; a top-edge drop then turns the root
            // vertical and places the window before that child, without nesting another panel.
            Right.Children[2].Remove();
            Right.Children[1].Remove();
            Root.Children[0].Remove();
            var last = Root.Children.Single();

            DropOn(window.DragHandle, z => z.DropZoneAction == "split" && ((EdgeDockingDropZone)z).InsertType == InsertType.Top);

            Assert.Equal(GARBEBEXStackPanelOrientation.Vertical, Root.Orientation);
            Assert.Equal(new ControlBase[] { window, last }, Root.Children);
        }

        [Fact]
        public void TheZoneBetweenTwoChildrenInsertsTheWindowThere()
        {
            var window = Floating;

            // The inserting zone between the root's two children puts the window at index 1,
            // giving three children.
            DropOn(window.DragHandle, z => z is InsertingDropZone && z.Source == Root);

            Assert.Same(window, Root.Children[1]);
            Assert.Equal(3, Root.Children.Count);
        }

        [Fact]
        public void ACellEdgeSplitsThatCell()
        {
            var window = Floating;
            var cell = Root.Children[0];

            // A splitcell zone carries the cell it splits in Data; its bottom edge replaces that
            // cell with a vertical stack panel holding the cell and then the window.
            DropOn(window.DragHandle, z => z.DropZoneAction == "splitcell" && z.Data == cell && ((EdgeDockingDropZone)z).InsertType == InsertType.Bottom);

            var split = (GARBEBEXStackPanel)Root.Children[0];
            Assert.Equal(GARBEBEXStackPanelOrientation.Vertical, split.Orientation);
            Assert.Equal(new ControlBase[] { cell, window }, split.Children);
        }

        [Fact]
        public void TheOuterEdgesOfTheFirstAndLastChildPutTheWindowFirstOrLast()
        {
            var window = Floating;
            // The number after the comma picks the end: 0 puts the window first, and 99 puts the
            // toolbar last, so the right panel grows from 3 children to 5.
            DropOn(window.DragHandle, z => z.DropZoneAction == "firstlast,0" && z.Source == Right);
            Assert.Same(window, Right.Children.First());

            var toolbar = _app.Find<GARBEBEXToolBar>("toolbar1");
            DropOn(toolbar.DragHandle, z => z.DropZoneAction == "firstlast,99" && z.Source == Right);
            Assert.Same(toolbar, Right.Children.Last());
            Assert.Equal(5, Right.Children.Count);
        }

        [Fact]
        public void ATabWindowDroppedOnAHeaderGivesItItsTabs()
        {
            _app.Run("click Add Window");
            var added = Layout.Children.OfType<GARBEBEXTabWindow>().Single();
            var tab = added.Children.Single();
            var target = (GARBEBEXTabWindow)Root.Children[0];

            // Dropping on a tab window's upper zone moves the added window's only tab to the end
            // of the target's tabs and takes the emptied window off the layout.
            DropOn(added.DragHandle, z => z is UpperHighlightingDropZone && z.Source == target);

            Assert.Same(tab, target.Children.Last());
            Assert.DoesNotContain(added, Layout.Children);
            Assert.Empty(added.Children);
        }

        [Fact]
        public void ATabDraggedOntoTheNextTabTakesItsPlace()
        {
            _app.Run("click Add Window");
            var target = (GARBEBEXTabWindow)Root.Children[0];
            var added = Layout.Children.OfType<GARBEBEXTabWindow>().Single();
            DropOn(added.DragHandle, z => z is UpperHighlightingDropZone && z.Source == target);
            var tabs = target.Children.ToList();

            // Pressing Tab Window 1, entering Tab Window 2 and releasing swaps the first two tabs
            // and leaves the third in place.
            _app.Run("down \"Tab Window 1\"", "enter \"Tab Window 2\"", "up \"Tab Window 1\"");

            Assert.Equal(new[] { tabs[1], tabs[0], tabs[2] }, target.Children);
        }

        [Fact]
        public void StackPanelsLayChildrenInCellsBehindSplittersAndStayWholeWhenOneGoes()
        {
            // The horizontal root has two columns. The right panel sits in column 1 with a left
            // margin of 4, and the single splitter is in column 1, aligned left; the right panel,
            // with three children, has two splitters.
            var grid = (Grid)VisualTreeHelper.GetChild(Root, 0);
            Assert.Equal(2, grid.ColumnDefinitions.Count);
            Assert.Equal(1, Right.GetValue(Grid.ColumnProperty));
            Assert.Equal(4, Right.Margin.Left);
            var splitter = grid.Children.OfType<GridSplitter>().Single();
            Assert.Equal(1, splitter.GetValue(Grid.ColumnProperty));
            Assert.Equal(HorizontalAlignment.Left, splitter.HorizontalAlignment);
            Assert.Equal(2, ((Grid)VisualTreeHelper.GetChild(Right, 0)).Children.OfType<GridSplitter>().Count());

            var debugWindow = Right.Children[0];
            // Removing two of the right panel's children leaves it one; the root then holds the
            // Debug window directly, in column 1 of the same grid and with the root as its
            // container.
            Right.Children[2].Remove();
            Right.Children[1].Remove();
            _app.Run("tree");

            Assert.Equal(new[] { Root.Children[0], debugWindow }, Root.Children);
            Assert.Same(Root, debugWindow.ContainerContext);
            Assert.Contains(debugWindow, grid.Children);
            Assert.Equal(1, debugWindow.GetValue(Grid.ColumnProperty));
        }

        [Fact]
        public void TabsCheckSwapAndDetachIntoAWindowThatFollowsThePointer()
        {
            var first = (GARBEBEXTabWindow)Root.Children[0];
            // A tab added with no content leaves CurrentContent null; the tab is removed again
            // before the clicks.
            var empty = new GARBEBEXTabItem { Title = "Empty" };
            first.Children.Add(empty);
            Assert.Null(first.CurrentContent);
            first.RemoveChild(empty);
            _app.Run("click Tab Window 1");
            Assert.Contains("GARBEBEXTabItem \"Tab Window 1\" [Checked]", _app.Print());
            Assert.Contains("GARBEBEXTabItem \"Tab Window 2\" [UnChecked]", _app.Tree);
            Assert.Equal("Content 1", ((TextBlock)first.CurrentContent).Text);

            var tab1 = first.Children[0];
            // The press, enter and release swap moves tab1 to index 1.
            _app.Run("down Tab Window 1", "enter Tab Window 2", "up Tab Window 1");
            Assert.Same(tab1, first.Children[1]);

            // Pressing a tab and leaving the window's drag handle detaches the tab into a new tab
            // window on top; zones appear only after the pointer moves and half a second passes.
            _app.Run("down Tab Window 1");
            _app.Do("leave", first.DragHandle);
            var detached = Layout.Children.OfType<GARBEBEXTabWindow>().Single();
            Assert.Same(tab1, detached.Children.Single());
            Assert.True(Canvas.GetZIndex(detached) > Canvas.GetZIndex(Floating));
            Assert.Empty(Zones());
            _app.Run("move 300 200", "wait 0.5");
            Assert.NotEmpty(Zones());
            Assert.Contains("GARBEBEXTabWindow [Normal] at 300,200", _app.Print());
            _app.Do("up", detached.DragHandle);
            Assert.Empty(Zones());
        }

        [Fact]
        public void AFloatingToolbarTakesItsSizeFromItsItemsAndNeverGoesWithoutUI()
        {
            var toolbar = _app.Find<GARBEBEXToolBar>("toolbar1");
            // Adding one item grows the floating toolbar's height from 185 to 240, one item's 55,
            // while each item stays 55 square and the separator 55×1.
            toolbar.AddChild(new GARBEBEXToolBarItem());
            _app.Run("tree");

            Assert.Equal(60, toolbar.Width);
            Assert.Equal(240, toolbar.Height);
            Assert.All(toolbar.Children.OfType<GARBEBEXToolBarItem>(), i => Assert.Equal(new[] { 55.0, 55.0 }, new[] { i.Width, i.Height }));
            var separator = toolbar.Children.OfType<GARBEBEXToolBarSeparator>().Single();
            Assert.Equal(new[] { 55.0, 1.0 }, new[] { separator.Width, separator.Height });

            // Setting NoUI on a floating toolbar is refused, and its state still reads Floating.
            toolbar.VisualState = WindowLayoutState.NoUI;
            Assert.Equal(WindowLayoutState.Floating, toolbar.VisualState);
        }

        [Fact]
        public void ATabOfAFloatingWindowIsRestoredFloatingAtItsStoredPlaceAndSize()
        {
            _app.Run("click Add Window");
            var window = Layout.Children.OfType<GARBEBEXTabWindow>().Single();
            var tab = (GARBEBEXTabItem)window.Children.Single();
            // Dragged to 100,50 and resized bottom-right to 340,200: 340 - 100 + 2 = 242 wide and
            // 200 - 50 + 2 = 152 high, the place and size that Restore brings back.
            Drag(window.DragHandle, 100, 50);
            _app.Do("down", window.ResizerBottomRight);
            _app.Run("move 340 200");
            _app.Do("up", window.ResizerBottomRight);

            // Removing the only tab also removes its window, and Restore builds a new tab window
            // around that tab.
            tab.Remove();
            Assert.DoesNotContain(window, Layout.Children);
            tab.Restore();

            var restored = Layout.Children.OfType<GARBEBEXTabWindow>().Single();
            Assert.NotSame(window, restored);
            Assert.Same(tab, restored.Children.Single());
            _app.Run("tree");
            Assert.Contains("GARBEBEXTabWindow [Normal] at 100,50 242×152", _app.Print());
        }

        [Fact]
        public void ATabWithNothingStoredComesBackFloatingAtItsAutomaticSize()
        {
            _app.Run("click Add Window");
            var debugWindow = (GARBEBEXTabWindow)Right.Children[0];
            // The added window is dropped onto the Debug window's header, so the Debug window
            // holds two tabs before Debug is clicked and closed.
            DropOn(Layout.Children.OfType<GARBEBEXTabWindow>().Single().DragHandle, z => z is UpperHighlightingDropZone && z.Source == debugWindow);
            _app.Run("click Debug", "click Close");
            // The View menu's Debug item is chosen twice; afterwards the Debug tab is in a
            // floating tab window of its own.
            for (var i = 0; i < 2; i++)
            {
                _app.Run("click View");
                _app.Do("click", _app.All<MenuItem>().Single(m => m.Text == "Debug"));
            }

            var restored = Layout.Children.OfType<GARBEBEXTabWindow>().Single();
            Assert.Equal("Debug", restored.Children.Single().Name);
            // The printed line ends right after [Normal], so no stored place or size is shown.
            Assert.Contains("GARBEBEXTabWindow [Normal]" + Environment.NewLine, _app.Print());
        }

        [Fact]
        public void ZonesAreSizedFromTheirTargetsAndLieOnTheirEdges()
        {
            // A press alone, with no move, brings up the zones here.
            _app.Do("down", Floating.DragHandle);
            var zones = Zones();

            var split = zones.Single(z => z.Item1.DropZoneAction == "split" && ((EdgeDockingDropZone)z.Item1).InsertType == InsertType.Top);
            var hotSpot = (FrameworkElement)split.Item2;
            // The top split hot spot is 40 high and is pulled 5 above its target's top edge by a
            // margin of -5.
            Assert.Equal(40, hotSpot.Height);
            Assert.Equal(-5, hotSpot.Margin.Top);
            Assert.Equal(VerticalAlignment.Top, hotSpot.VerticalAlignment);
            var insert = (FrameworkElement)VisualTreeHelper.GetParent(zones.Single(z => z.Item1 is InsertingDropZone && z.Item1.Source == Root).Item2);
            // The parent of the root's inserting hot spot sits at left -102 and is 200 wide and
            // 700 high.
            Assert.Equal(new[] { -102.0, 200, 700 }, new[] { Canvas.GetLeft(insert), insert.Width, insert.Height });
            var cell = (FrameworkElement)zones.First(z => z.Item1.DropZoneAction == "splitcell").Item2;
            // A splitcell hot spot is 5 thick, measured as its height when that is set and as its
            // width otherwise.
            Assert.Equal(5, double.IsNaN(cell.Height) ? cell.Width : cell.Height);
            _app.Do("up", Floating.DragHandle);
        }

        [Fact]
        public void InsertTakesItsIndexFromTheZoneAndIgnoresAnythingElse()
        {
            var window = Floating;

            // With the non-numeric action first, OnDrop leaves the window on the layout; with
            // action 2 it puts the window at index 2 of the right panel.
            Right.OnDrop(new InsertingDropZone(Right, new Rect(), false, new Thickness()) { DropZoneAction = "first" }, window);
            Assert.Contains(window, Layout.Children);

            Right.OnDrop(new InsertingDropZone(Right, new Rect(), false, new Thickness()) { DropZoneAction = "2" }, window);
            Assert.Same(window, Right.Children[2]);
        }

        [Fact]
        public void AWindowRegistersOnceAndUnregistersWhenItLeavesTheLayout()
        {
            var manipulator = Layout.WindowManipulator;
            var windows = GARBEBEXLayoutPanel.PersistentControlRegistry.OfType<WindowBase>().ToList();
            // Each window in the static registry is registered with the manipulator once, and
            // rebuilding the layout with Switch Orientation adds no duplicates.
            Assert.Equal(windows.Count, manipulator.GetRegisteredWindows().Count());
            _app.Run("click Switch Orientation");
            Assert.Equal(windows.Count, manipulator.GetRegisteredWindows().Count());

            var toolbar = _app.Find<GARBEBEXToolBar>("toolbar1");
            // Removing the toolbar unregisters it and Restore registers it again; each change is
            // checked after a tree run.
            toolbar.Remove();
            _app.Run("tree");
            Assert.DoesNotContain(toolbar, manipulator.GetRegisteredWindows());

            toolbar.Restore();
            _app.Run("tree");
            Assert.Contains(toolbar, manipulator.GetRegisteredWindows());

            // After Dispose, neither a drag nor a bottom-right resize changes the floating window:
            // no position is printed and it stays 200×120.
            manipulator.Dispose();
            Drag(Floating.DragHandle, 40, 40);
            Drag(Floating.ResizerBottomRight, 400, 400);
            Assert.Contains("GARBEBEXWindow [Normal] 200×120", _app.Print());
        }
    }
}
