/*
 * A docking container that lays its child windows out along one axis inside the Grid from its
 * control template: one column per child when horizontal, one row per child when vertical, with a
 * GridSplitter between neighbours. Any change to the children or to Orientation rebuilds that
 * Grid, or, before the template's Grid has been found, sets _updateAfterLoad so OnLoaded rebuilds
 * it once the Grid exists. As a drag-and-drop target it offers drop zones around the panel, at the
 * boundaries between children and on the edges of each child, and OnDrop turns the chosen zone
 * into an insert, an append or a split into a new perpendicular panel. RemoveChild keeps the
 * nesting shallow: a panel left with one child hands that child to its own parent and leaves the
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using ObveNor.Silverlight.Controls.DragDrop;

namespace ObveNor.Silverlight.Controls
{
    /// <summary>
    /// Child elements written inside this panel in XAML go into Children.
    /// </summary>
    [ContentProperty("Children")]
    public sealed class GARBEBEXStackPanel : ContainerBase
    {
        /// <summary>
        /// Width or height of each GridSplitter and the leading margin given to every child after
        /// the first. The drop-zone offsets below also use it, plus one, which gives 5.
        /// </summary>
        private const double DefaultSplitterThickness = 4;

        /// <summary>
        /// Fallback size for a child's column or row when the child has no ColumnDefinition or
        /// RowDefinition attached; 1* makes such children share the free space equally.
        /// </summary>
        private readonly GridLength _defaultGridLength = new GridLength(1, GridUnitType.Star);

        #region DependencyProperties

        /// <summary>
        /// Applied to every splitter that already exists when the value changes, and copied into
        /// each splitter made during a rebuild.
        /// </summary>
        public static readonly DependencyProperty ShowsPreviewProperty =
            DependencyProperty.Register("ShowsPreview", typeof (bool), typeof (GARBEBEXStackPanel),
                                        new PropertyMetadata(false, OnShowsPreviewChanging));

        /// <summary>
        /// Changing it rebuilds the grid, or defers the rebuild to OnLoaded when the template's
        /// Grid is not known yet.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(GARBEBEXStackPanelOrientation), typeof(GARBEBEXStackPanel),
                                        new PropertyMetadata(GARBEBEXStackPanelOrientation.Horizontal, OnOrientationChanging));

        /// <summary>
        /// Attached to a child to give its own column sizing in a horizontal panel. The same
        /// instance is added back to the grid on every rebuild, after the grid's definitions are
        /// cleared.
        /// </summary>
        public static readonly DependencyProperty ColumnDefinitionProperty =
            DependencyProperty.RegisterAttached("ColumnDefinition", typeof (ColumnDefinition), typeof (GARBEBEXStackPanel),
                                                new PropertyMetadata(null));

        /// <summary>
        /// Row counterpart of ColumnDefinition, used when the panel is vertical.
        /// </summary>
        public static readonly DependencyProperty RowDefinitionProperty =
            DependencyProperty.RegisterAttached("RowDefinition", typeof (RowDefinition), typeof (GARBEBEXStackPanel),
                                                new PropertyMetadata(null));

        public static readonly DependencyProperty ResizableProperty =
            DependencyProperty.RegisterAttached("Resizable", typeof (bool), typeof (GARBEBEXStackPanel),
                                                new PropertyMetadata(true));

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GARBEBEXStackPanel"/> class.
        /// </summary>
        public GARBEBEXStackPanel()
        {
            // Makes the panel take its template, which must contain the Grid that OnLoaded looks
            // up, from the default style for this type.
            DefaultStyleKey = typeof (GARBEBEXStackPanel);

            // GetDropZones offers the boundary, edge and split-cell zones only while this is true.
            AllowDrop = true;
        }

        #endregion

        #region DependencyPropertyChangedCallbacks

        /// <summary>
        /// Called with the new value already stored, so RebuildGridLayout reads the new orientation
        /// through IsHorizontal.
        /// </summary>
        private static void OnOrientationChanging(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var stackPanel = d as GARBEBEXStackPanel;
            if (stackPanel == null)
                return;

            if (stackPanel._grid == null)
                stackPanel._updateAfterLoad = true;
            else
                stackPanel.RebuildGridLayout();
        }

        /// <summary>
        /// Only updates splitters that already exist; the next rebuild picks up the value through
        /// the ShowsPreview getter.
        /// </summary>
        private static void OnShowsPreviewChanging(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var stackPanel = d as GARBEBEXStackPanel;
            if (stackPanel == null)
                return;

            stackPanel.ChangeGridSplitterPreview((bool) e.NewValue);
        }

        /// <summary>
        /// Strips any floating layout from a child before it is placed in a grid cell. NaN width
        /// and height mean automatic size, so together with Stretch the child fills its cell. A
        /// null argument throws ArgumentNullException.
        /// </summary>
        private static void InitializeDockedProperties(ContainerBase control)
        {
            if (control == null) throw new ArgumentNullException("control");

            control.RenderTransform = null;
            control.Height = Double.NaN;
            control.Width = Double.NaN;
            control.HorizontalAlignment = HorizontalAlignment.Stretch;
            control.VerticalAlignment = VerticalAlignment.Stretch;
            control.Margin = new Thickness(0);
            // Each child starts in cell 0,0; the rebuild then moves every child after the first
            // into its own column or row.
            Grid.SetColumn(control, 0);
            Grid.SetRow(control, 0);

            // A window that was floating becomes docked and can no longer be dragged freely while
            // it sits in this panel.
            if ((control is WindowBase) && (((WindowBase) control).VisualState == WindowLayoutState.Floating))
            {
                ((WindowBase) control).VisualState = WindowLayoutState.Docked;
                ((WindowBase) control).IsDragEnabled = false;
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Does nothing before OnLoaded has found the Grid. Otherwise it walks all splitters in the
        /// grid, which are only the ones made by the last rebuild.
        /// </summary>
        private void ChangeGridSplitterPreview(bool newSetting)
        {
            if (_grid == null)
                return;

            IObservable<GridSplitter> allSplitters = _grid.FindAllElementsByType<GridSplitter>();

            foreach (GridSplitter splitter in allSplitters.ToEnumerable())
            {
                splitter.ShowsPreview = newSetting;
            }
        }

        /// <summary>
        /// Every call starts from an empty grid, so each child and each splitter is added exactly
        /// once per rebuild, and children removed since the last rebuild simply disappear from it.
        /// Callers must make sure _grid is set first.
        /// </summary>
        private void RebuildGridLayout()
        {
            _grid.Children.Clear();
            _grid.ColumnDefinitions.Clear();
            _grid.RowDefinitions.Clear();

            if (IsHorizontal)
                RebuildGridHorizontal();
            else
                RebuildGridVertical();

            LayoutContext.DebugTree("RebuildGridLayout", true);
        }

        /// <summary>
        /// Worked example with three children A, B and C: A goes in column 0 with no splitter. B
        /// gets column 1, a 4 px left margin and a 4 px splitter at the left edge of column 1. C
        /// gets the same in column 2. The result is three column definitions and two splitters.
        /// With a single child no column definitions are added at all, so that child fills the
        /// whole grid.
        /// </summary>
        private void RebuildGridHorizontal()
        {
            Children.ToObservable().Subscribe(i =>
                {
                    // Children are expected to be ContainerBase. For any other child the cast
                    // gives null and InitializeDockedProperties throws ArgumentNullException.
                    InitializeDockedProperties(i as ContainerBase);

                    _grid.Children.Add(i);

                    // A lone child needs neither a column definition nor a splitter.
                    if (Children.Count == 1) return;

                    _grid.ColumnDefinitions.Add(GetColumnDefinition(i) != null
                                                  ? GetColumnDefinition(i)
                                                  : new ColumnDefinition {Width = _defaultGridLength});

                    // The first child still gets its column definition above, but it stays in
                    // column 0 with no margin and no splitter.
                    if (Children.IndexOf(i) == 0) return;

                    Grid.SetColumn(i, _grid.ColumnDefinitions.Count - 1);
                    // The splitter lies over the first 4 px of this column, so the margin keeps
                    // the child's content out from under it.
                    i.Margin = new Thickness(DefaultSplitterThickness, 0, 0, 0);

                    var splitter = new GridSplitter
                        {
                            Width = DefaultSplitterThickness,
                            Height = Double.NaN,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            ShowsPreview = ShowsPreview
                        };

                    // The splitter shares the child's column and is aligned to the left, which
                    // places it on the boundary with the previous column, so dragging it resizes
                    // those two columns.
                    Grid.SetColumn(splitter, _grid.ColumnDefinitions.Count - 1);
                    _grid.Children.Add(splitter);
                });
        }

        /// <summary>
        /// Same steps as RebuildGridHorizontal with rows instead of columns: each child after the
        /// first gets a 4 px top margin and a splitter aligned to the top of its row.
        /// </summary>
        private void RebuildGridVertical()
        {
            Children.ToObservable().Subscribe(i =>
                {
                    InitializeDockedProperties(i as ContainerBase);

                    _grid.Children.Add(i);

                    if (Children.Count == 1) return;

                    _grid.RowDefinitions.Add(GetRowDefinition(i) != null
                                               ? GetRowDefinition(i)
                                               : new RowDefinition {Height = _defaultGridLength});

                    if (Children.IndexOf(i) == 0) return;

                    Grid.SetRow(i, _grid.RowDefinitions.Count - 1);
                    i.Margin = new Thickness(0, DefaultSplitterThickness, 0, 0);

                    var splitter = new GridSplitter
                        {
                            Width = Double.NaN,
                            Height = DefaultSplitterThickness,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Top,
                            ShowsPreview = ShowsPreview
                        };

                    Grid.SetRow(splitter, _grid.RowDefinitions.Count - 1);
                    _grid.Children.Add(splitter);
                });
        }

        /// <summary>
        /// Handles a drop on one of the "split" zones. GetDropZones creates these only while this
        /// panel's container is the layout panel, and places them on the edges that lie across the
        /// panel's axis, so the dropped window always ends up along the perpendicular axis.
        /// </summary>
        private void Split(WindowBase windowToDrop, EdgeDockingDropZone dropZone)
        {
            // The window is detached first, so if it came from this same panel, the Children.Count
            // test below already leaves it out.
            windowToDrop.ContainerContext.RemoveChild(windowToDrop);
            UpdateLastKnownDimensions(this, windowToDrop);
            // Turns the window to the perpendicular axis, which is the axis it will have in the
            // re-oriented or new panel. AddChild and InsertChild later set it to that same value
            // again.
            if (windowToDrop is IOrientingControl)
            {
                ((IOrientingControl) windowToDrop).Orientation = Orientation == GARBEBEXStackPanelOrientation.Horizontal
                                                                     ? System.Windows.Controls.Orientation.Vertical
                                                                     : System.Windows.Controls.Orientation.Horizontal;
            }

            // With at most one child, this panel is re-used directly, turned to the drop edge's axis
            // (the split zones lie across it). Left/Top puts the window first; Right/Bottom appends it.
            if (Children.Count <= 1)
            {
                Orientation = Orientation == GARBEBEXStackPanelOrientation.Horizontal
                                  ? GARBEBEXStackPanelOrientation.Vertical
                                  : GARBEBEXStackPanelOrientation.Horizontal;
                switch (dropZone.InsertType)
                {
                    case InsertType.Left:
                    case InsertType.Top:
                        InsertChild(0, windowToDrop);
                        break;
                    case InsertType.Right:
                    case InsertType.Bottom:
                        AddChild(windowToDrop);
                        break;
                    default:
                        throw new GARBEBEXControlException("Incorrect Insert Type");
                }
                windowToDrop.ContainerContext = this;
            }
            else
            {
                // With two or more children this whole panel is wrapped: a new perpendicular panel
                // takes this panel's index in the old container, and holds this panel and the
                // window as its two children, in the order the drop edge asks for.
                int indexOf = ContainerContext.Children.IndexOf(this);
                ContainerBase oldContainer = ContainerContext;
                // The old container and the index are saved before this removal, because
                // ContainerContext and the position in Children refer to the old parent only until
                // then.
                ContainerContext.RemoveChild(this);
                var stackPanel =
                    new GARBEBEXStackPanel
                        {
                            Orientation =
                                Orientation == GARBEBEXStackPanelOrientation.Horizontal
                                    ? GARBEBEXStackPanelOrientation.Vertical
                                    : GARBEBEXStackPanelOrientation.Horizontal
                        };
                UpdateLastKnownDimensions(stackPanel, windowToDrop);
                oldContainer.InsertChild(indexOf, stackPanel);
                if (dropZone.InsertType == InsertType.Top || dropZone.InsertType == InsertType.Left)
                {
                    stackPanel.AddChild(windowToDrop);
                    stackPanel.AddChild(this);
                }
                else
                {
                    stackPanel.AddChild(this);
                    stackPanel.AddChild(windowToDrop);
                }
                ContainerContext = stackPanel;
                windowToDrop.ContainerContext = stackPanel;
                if (Children.Count == 1)
                    RebuildGridLayout();
            }
        }

        /// <summary>
        /// The zone's action text must be a plain integer child index; if it is not, the drop is
        /// ignored. Boundary zones carry 1 to Count-1, which inserts the window just before that
        /// child, and the "firstlast,0" zone is reduced to "0" by OnDrop before it gets here.
        /// </summary>
        private void Insert(WindowBase windowToDrop, GARBEBEXDropZoneBase dropZone)
        {
            int addToIndex;
            if (!int.TryParse(dropZone.DropZoneAction, out addToIndex))
                return;
            InsertChild(addToIndex, windowToDrop);
        }

        /// <summary>
        /// Handles a drop on an edge of one child, which is carried in the zone's Data. It does
        /// nothing unless Data is a ControlBase. With at most one child it behaves like the first
        /// branch of Split. Otherwise that child's cell is replaced by a new perpendicular panel
        /// that holds the child and the window.
        /// </summary>
        private void SplitCell(WindowBase windowToDrop, EdgeDockingDropZone dropZone)
        {
            if (!(dropZone.Data is ControlBase))
                return;
            windowToDrop.ContainerContext.RemoveChild(windowToDrop);
            if (windowToDrop is IOrientingControl)
            {
                ((IOrientingControl) windowToDrop).Orientation = Orientation == GARBEBEXStackPanelOrientation.Horizontal
                                                                     ? System.Windows.Controls.Orientation.Vertical
                                                                     : System.Windows.Controls.Orientation.Horizontal;
            }
            var dropTarget = dropZone.Data as ControlBase;

            if (Children.Count <= 1)
            {
                Orientation = Orientation == GARBEBEXStackPanelOrientation.Horizontal
                                  ? GARBEBEXStackPanelOrientation.Vertical
                                  : GARBEBEXStackPanelOrientation.Horizontal;
                // The dimensions are recorded after the window has been detached but before it is
                // added here.
                UpdateLastKnownDimensions(this, windowToDrop);
                switch (dropZone.InsertType)
                {
                    case InsertType.Left:
                    case InsertType.Top:
                        InsertChild(0, windowToDrop);
                        break;
                    case InsertType.Right:
                    case InsertType.Bottom:
                        AddChild(windowToDrop);
                        break;
                    default:
                        throw new GARBEBEXControlException("Incorrect Insert Type");
                }
                windowToDrop.ContainerContext = this;
            }
            else
            {
                // Example: with children [A, B, C] and a drop on B's bottom edge, the new panel is
                // inserted at index 1, giving [A, P, B, C]. B is then removed, giving [A, P, C],
                // and P is filled with B and then the window.
                int indexOf = Children.IndexOf(dropTarget);
                var stackPanel =
                    new GARBEBEXStackPanel
                        {
                            Orientation =Orientation == GARBEBEXStackPanelOrientation.Horizontal
                                ? GARBEBEXStackPanelOrientation.Vertical
                                : GARBEBEXStackPanelOrientation.Horizontal
                        };
                UpdateLastKnownDimensions(stackPanel, windowToDrop);
                // Inserting the new panel before removing the target keeps at least three children
                // at the moment of removal, so RemoveChild takes its plain path rather than
                // collapsing or removing this panel.
                InsertChild(indexOf, stackPanel);
                RemoveChild(dropTarget);
                switch (dropZone.InsertType)
                {
                    case InsertType.Left:
                    case InsertType.Top:
                        stackPanel.AddChild(windowToDrop);
                        stackPanel.AddChild(dropTarget);
                        break;
                    case InsertType.Right:
                    case InsertType.Bottom:
                        stackPanel.AddChild(dropTarget);
                        stackPanel.AddChild(windowToDrop);
                        break;
                    default:
                        throw new GARBEBEXControlException("Incorrect Insert Type");
                }
                dropTarget.ContainerContext = stackPanel;
                windowToDrop.ContainerContext = stackPanel;
            }
        }

        /// <summary>
        /// Prefers a set size and falls back to the rendered size. For example, a window with Width
        /// NaN and ActualWidth 300 records 300. The values are stored on the container, not on the
        /// control.
        /// </summary>
        private static void UpdateLastKnownDimensions(ContainerBase container, ControlBase control)
        {
            container.LastKnownHeight = !Double.IsNaN(control.Height) ? control.Height : control.ActualHeight;
            container.LastKnownWidth = !Double.IsNaN(control.Width) ? control.Width : control.ActualWidth;
        }

        #endregion

        #region Properties

        internal bool IsHorizontal
        {
            get { return Orientation == GARBEBEXStackPanelOrientation.Horizontal; }
        }

        /// <summary>
        /// True when this panel sits directly in the layout panel; only then does it offer the
        /// outer split zones, and only then is it kept when it runs out of children.
        /// </summary>
        private bool IsRootPanel
        {
             get { return ContainerContext is GARBEBEXLayoutPanel; }
        }

        #endregion

        #region Events

        /// <summary>
        /// Looks up the Grid from the template, which is why every rebuild has to wait for this
        /// method. A template without a Grid throws.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            _grid = this.FindElement<Grid>();

            if (_grid == null)
                throw new GARBEBEXControlException("Unable to find Grid in template");

            // Registered on every load and unregistered in OnUnLoaded, so the drag manipulator
            // only queries panels that are in the visual tree.
            LayoutContext.WindowManipulator.RegisterDragDropTarget(this);

            // When nothing changed before loading, the grid is left as it is.
            if (!_updateAfterLoad) return;

            // Marks that a deferred rebuild has run, so a later template change in OnApplyTemplate
            // rebuilds into the new Grid.
            _firstLoad = true;
            _updateAfterLoad = false;

            RebuildGridLayout();
        }

        protected override void OnUnLoaded()
        {
            base.OnUnLoaded();
            LayoutContext.WindowManipulator.UnRegisterDragDropTarget(this);
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Runs when a template is applied. After a deferred rebuild has happened, it empties the
        /// old Grid, finds the Grid of the new template and rebuilds into it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (_firstLoad)
            {
                // The old grid is emptied before the lookup so that the children and splitters
                // leave it; a Silverlight element can have only one visual parent, so adding them
                // to the new grid while they are still in the old one would fail.
                _grid.Children.Clear();
                _grid.ColumnDefinitions.Clear();
                _grid.RowDefinitions.Clear();
                _grid = this.FindElement<Grid>();
                RebuildGridLayout();
            }
        }

        /// <summary>
        /// Takes the child out of any container it is in, then gives it this panel's axis when it
        /// can be oriented. The base call changes Children, which leads to a rebuild through
        /// OnCollectionChanged.
        /// </summary>
        public override void AddChild(ControlBase childToAdd)
        {
            if (childToAdd.ContainerContext != null)
                childToAdd.ContainerContext.RemoveChild(childToAdd);
            // This sets this panel's LastKnownHeight and LastKnownWidth from the incoming child,
            // using the rules in UpdateLastKnownDimensions.
            UpdateLastKnownDimensions(this, childToAdd);
            if (childToAdd is IOrientingControl)
            {
                ((IOrientingControl) childToAdd).Orientation = Orientation == GARBEBEXStackPanelOrientation.Horizontal
                                                                   ? System.Windows.Controls.Orientation.Horizontal
                                                                   : System.Windows.Controls.Orientation.Vertical;
            }
            base.AddChild(childToAdd);
        }

        /// <summary>
        /// Same steps as AddChild, but places the child at the given index. Since the child is
        /// detached first, an index taken before the call refers to the list after that removal.
        /// </summary>
        public override void InsertChild(int insertAtIndexOf, ControlBase childToInsert)
        {
            if (childToInsert.ContainerContext != null)
                childToInsert.ContainerContext.RemoveChild(childToInsert);
            UpdateLastKnownDimensions(this, childToInsert);
            if (childToInsert is IOrientingControl)
            {
                ((IOrientingControl) childToInsert).
                    Orientation = Orientation == GARBEBEXStackPanelOrientation.Horizontal
                                  ? System.Windows.Controls.Orientation.Horizontal
                                  : System.Windows.Controls.Orientation.Vertical;
            }
            base.InsertChild(insertAtIndexOf, childToInsert);
        }

        /// <summary>
        /// Keeps nesting flat after a removal. Two children become one: the survivor is promoted
        /// into this panel's place in a parent stack panel, or, in the root panel, an inner stack
        /// panel left alone replaces the root. One child becomes none: a panel that is not the root
        /// removes itself from its parent, which can cascade upward.
        /// </summary>
        public override void RemoveChild(ControlBase childToRemove)
        {
            if (childToRemove == null) throw new ArgumentNullException("childToRemove");
            if (!Children.Contains(childToRemove)) throw new GARBEBEXControlException("child is not part of the Children collection");

            // if there are two children to this stack panel, 
            // and we are removing one of them, we need to figure
            // out which type of stackpanel container we are in

            if (Children.Count == 2)
            {
                base.RemoveChild(childToRemove);
                var remainingChild = Children[0];

                // are we the parent of a different stackpanel
                // or the child of a stackpanel?
                // either way, if we have a parent stackpanel and we only have one child
                // that child needs to get promoted one level up

                if (ContainerContext is GARBEBEXStackPanel || (IsRootPanel && remainingChild is GARBEBEXStackPanel))
                {
                    // Example: a parent holds [X, this] and this holds [B]; afterwards the parent
                    // holds [X, B] and B points to the parent. The parent's Children collection is
                    // edited directly, because calling the parent's RemoveChild would run these
                    // collapse rules on the parent as well.
                    Children.Remove(remainingChild);
                    remainingChild.ContainerContext = null;
                    int indexOf = ContainerContext.Children.IndexOf(this);
                    ContainerContext.Children.Remove(this);
                    ContainerContext.Children.Insert(indexOf, remainingChild);
                    remainingChild.ContainerContext = ContainerContext;
                    // This panel is left with no children and no container.
                    ContainerContext = null;

                }
            }
            else if (Children.Count == 1) // this is just an empty remnant stackpanel, remove it from its parent
            {
                base.RemoveChild(childToRemove);

                // The root panel stays in the layout panel even when it is empty; any other empty
                // panel is removed, and this may in turn collapse its parent.
                if (!IsRootPanel)
                {
                    ContainerContext.RemoveChild(this);
                }
            }
            else
                base.RemoveChild(childToRemove);
        }

        /// <summary>
        /// Only dragged windows get this panel's zones; any other data gets just the base zones.
        /// All bounds are in the coordinates of LayoutContext.RootVisual, so zones from different
        /// panels can be compared with one pointer position.
        /// </summary>
        public override IEnumerable<DropZoneBase> GetDropZones(object sourceData)
        {
            if (!(sourceData is WindowBase))
                return base.GetDropZones(sourceData);

            var zones = new List<DropZoneBase>();

            // The outer split zones appear only on the root panel and only while the layout allows
            // docking. They lie on the two edges across the axis: top and bottom for a horizontal
            // panel, left and right for a vertical one.
            if ((IsRootPanel) && LayoutContext.AllowDocking)
            {
                GeneralTransform panelTransform = TransformToVisual(LayoutContext.RootVisual);
                Point panelPosition = panelTransform.Transform(new Point(0, 0));

                var panelBounds = new Rect(panelPosition.X, panelPosition.Y, ActualWidth, ActualHeight);

                // One set of drop zones on the container, for each action to insert a container around the whole container
                if (IsHorizontal)
                {
                    // The offset is 5 (the splitter thickness plus one) on the edge the zone
                    // belongs to.
                    zones.Add(new EdgeDockingDropZone(InsertType.Top, this, panelBounds, new Thickness(0, -DefaultSplitterThickness - 1, 0, 0))
                        {
                            DropZoneAction = "split"
                        });
                    zones.Add(new EdgeDockingDropZone(InsertType.Bottom, this, panelBounds, new Thickness(0, 0, 0, -DefaultSplitterThickness - 1))
                        {
                            DropZoneAction = "split"
                        });
                }
                else
                {
                    zones.Add(new EdgeDockingDropZone(InsertType.Left, this, panelBounds, new Thickness(-DefaultSplitterThickness - 1, 0, 0, 0))
                        {
                            DropZoneAction = "split"
                        });
                    zones.Add(new EdgeDockingDropZone(InsertType.Right, this, panelBounds, new Thickness(0, 0, -DefaultSplitterThickness - 1, 0))
                        {
                            DropZoneAction = "split"
                        });
                }
            }

            // Whether or not the root zones above were added, these zones are added only while
            // AllowDrop is set.
            if (AllowDrop)
            {
                if (Children.Count > 1)
                {
                    // The splitter's size gives the width of the boundary zones. If no splitter is
                    // found yet, only the base zones are returned, and any split zones added above
                    // are not included.
                    var splitter = _grid.Children.FirstOrDefault(o => o is GridSplitter) as GridSplitter;
                    if (splitter == null)
                        return base.GetDropZones(sourceData);

                    var halfSplitter = (IsHorizontal ? splitter.Width : splitter.Height)/2;

                    // Each boundary zone is 20% of the average space per boundary, rounded up.
                    // Example: ActualWidth 600 with 3 children gives 600 / 2 × 0.2 = 60, so bit is
                    // 60 and halfBit is 30.
                    var bit = Math.Ceiling((IsHorizontal ? ActualWidth : ActualHeight)/(Children.Count - 1)*0.2);
                    var halfBit = bit/2;

                    // One zone per boundary, starting at 1 because the first child has no splitter
                    // before it.
                    for (int i = 1; i < Children.Count; i++)
                    {
                        GeneralTransform childTransform = Children[i].TransformToVisual(LayoutContext.RootVisual);
                        Point childPosition = childTransform.Transform(new Point(0, 0));

                        // A child's origin lies just past its 4 px margin, so child.X −
                        // halfSplitter is the centre of the splitter. Subtracting halfBit as well
                        // centres the zone on it: with the numbers above, the zone starts 32 px
                        // left of the child and is 60 px wide. Only one of these two rectangles is
                        // used, depending on the orientation.
                        var columnBounds = new Rect(childPosition.X - halfSplitter - halfBit, childPosition.Y, bit, ActualHeight);
                        var rowBounds = new Rect(childPosition.X, childPosition.Y - halfSplitter - halfBit, ActualWidth, bit);

                        zones.Add(IsHorizontal
                                      ? new InsertingDropZone(this, columnBounds, true, DropZoneBase.NoOffsets)
                                      {
                                          DropZoneAction = i.ToString()
                                      }
                                      : new InsertingDropZone(this, rowBounds, false, DropZoneBase.NoOffsets)
                                      {
                                          DropZoneAction = i.ToString()
                                      });
                    }
                }

                // Edge zones on the outer side of the first and the last child, for putting a
                // window at either end of the panel. With a single child both zones sit on that
                // same child.
                ControlBase firstChild = Children.FirstOrDefault();
                ControlBase lastChild = Children.LastOrDefault();

                if (firstChild != null && lastChild != null)
                {
                    GeneralTransform firstTransform = firstChild.TransformToVisual(LayoutContext.RootVisual);
                    Point firstPosition = firstTransform.Transform(new Point(0, 0));

                    var firstBounds = new Rect(firstPosition.X, firstPosition.Y, firstChild.ActualWidth, firstChild.ActualHeight);

                    // The index after the comma is read by OnDrop, where "0" means insert at the
                    // front and any other value means append.
                    zones.Add(new EdgeDockingDropZone((IsHorizontal) ? InsertType.Left : InsertType.Top, this, firstBounds,
                                                      IsHorizontal
                                                          ? new Thickness(3, 0, 0, 0)
                                                          : new Thickness(0, 3, 0, 0))
                        {
                            DropZoneAction = "firstlast,0"
                        });

                    GeneralTransform lastTransform = lastChild.TransformToVisual(LayoutContext.RootVisual);
                    Point lastPosition = lastTransform.Transform(new Point(0, 0));

                    var lastBounds = new Rect(lastPosition.X, lastPosition.Y, lastChild.ActualWidth, lastChild.ActualHeight);

                    zones.Add(new EdgeDockingDropZone((IsHorizontal) ? InsertType.Right : InsertType.Bottom, this, lastBounds,
                                                      IsHorizontal
                                                          ? new Thickness(0, 0, 3, 0)
                                                          : new Thickness(0, 0, 0, 3))
                        {
                            DropZoneAction = "firstlast,99"
                        });
                }

                // Two split-cell zones per child on its edges across the axis, each carrying the
                // child in Data so SplitCell knows which cell to divide.
                foreach (ControlBase child in Children)
                {
                    // for each child we want to an edge dock at the top/bottom of the row
                    GeneralTransform childTransform = child.TransformToVisual(LayoutContext.RootVisual);
                    Point childPosition = childTransform.Transform(new Point(0, 0));
                    var childBounds = new Rect(childPosition.X, childPosition.Y, child.ActualWidth, child.ActualHeight);
                    zones.Add(new EdgeDockingDropZone(
                                  IsHorizontal ? InsertType.Top : InsertType.Left,
                                  this, childBounds,
                                  IsHorizontal ? new Thickness(0, DefaultSplitterThickness + 1, 0, 0) : new Thickness(DefaultSplitterThickness + 1, 0, 0, 0))
                        {
                            DropZoneAction = "splitcell",
                            Data = child
                        });
                    zones.Add(new EdgeDockingDropZone(
                                  IsHorizontal ? InsertType.Bottom : InsertType.Right, this, childBounds,
                                  IsHorizontal ? new Thickness(0, 0, 0, DefaultSplitterThickness + 1) : new Thickness(0, 0, DefaultSplitterThickness + 1, 0))
                        {
                            DropZoneAction = "splitcell",
                            Data = child
                        });
                }
            }

            // The base zones are added last, after all of this panel's own zones.
            zones.AddRange(base.GetDropZones(sourceData));

            return zones;
        }

        /// <summary>
        /// Every change to Children rebuilds the whole grid once it exists. Before that it only
        /// sets the flag that OnLoaded checks.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_grid != null)
                RebuildGridLayout();
            else
                _updateAfterLoad = true;

            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Dispatches on the zone's type and action text. The test for "split" is an exact match,
        /// so "splitcell" zones fall through to their own branch. A drop of anything but a window
        /// returns before the base call.
        /// </summary>
        public override void OnDrop(DropZoneBase dropZone, object dropData)
        {
            var window = dropData as WindowBase;
            if (window == null) return;

            EdgeDockingDropZone edgeZone;
            if (dropZone is EdgeDockingDropZone  && ((EdgeDockingDropZone)dropZone).DropZoneAction == "split")
            {
                edgeZone = dropZone as EdgeDockingDropZone;
                Split(window, edgeZone);
            }
            else if (dropZone is InsertingDropZone)
            {
                InsertingDropZone insertingZone = dropZone as InsertingDropZone;
                Insert(window, insertingZone);
            }
            else if (dropZone is EdgeDockingDropZone && ((EdgeDockingDropZone)dropZone).DropZoneAction.StartsWith("splitcell"))
            {
                edgeZone = dropZone as EdgeDockingDropZone;
                SplitCell(window, edgeZone);
            }
            else if (dropZone is EdgeDockingDropZone && ((EdgeDockingDropZone)dropZone).DropZoneAction.StartsWith("firstlast"))
            {
                edgeZone = dropZone as EdgeDockingDropZone;
                // "firstlast,0" or "firstlast,99" is split at the comma. The zone's action is
                // overwritten with the bare index so that Insert can parse it; after that, the
                // same zone object no longer matches this branch.
                var strings = edgeZone.DropZoneAction.Split(',');
                if (strings.Length == 2)
                {
                    edgeZone.DropZoneAction = strings[1];
                    if (edgeZone.DropZoneAction == "0")
                        Insert(window, edgeZone);
                    else
                        AddChild(window);
                }
            }

            // The base handler runs after every handled window drop, including drops whose zone
            // matched none of the branches above.
            base.OnDrop(dropZone, dropData);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// See ShowsPreviewProperty; setting it updates the existing splitters at once.
        /// </summary>
        public bool ShowsPreview
        {
            get { return (bool)GetValue(ShowsPreviewProperty); }
            set { SetValue(ShowsPreviewProperty, value); }
        }

        /// <summary>
        /// Horizontal lays children out left to right in columns; any other value lays them out top
        /// to bottom in rows. Setting it rebuilds the grid.
        /// </summary>
        public GARBEBEXStackPanelOrientation Orientation
        {
            get { return (GARBEBEXStackPanelOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        #endregion

        #region Attached Properties

        public static void SetColumnDefinition(ControlBase element, ColumnDefinition value)
        {
            element.SetValue(ColumnDefinitionProperty, value);
        }

        /// <summary>
        /// A null element gives null, which the rebuild treats like "no definition" and replaces
        /// with a 1* column.
        /// </summary>
        public static ColumnDefinition GetColumnDefinition(ControlBase element)
        {
            return element != null ? (ColumnDefinition)element.GetValue(ColumnDefinitionProperty) : null;
        }

        public static void SetRowDefinition(ControlBase element, RowDefinition value)
        {
            element.SetValue(RowDefinitionProperty, value);
        }

        /// <summary>
        /// Same as GetColumnDefinition for rows.
        /// </summary>
        public static RowDefinition GetRowDefinition(ControlBase element)
        {
            return element != null ? (RowDefinition)element.GetValue(RowDefinitionProperty) : null;
        }

        public static void SetResizable(ControlBase element, bool value)
        {
            element.SetValue(ResizableProperty, value);
        }

        public static bool GetResizable(ControlBase element)
        {
            return (bool)element.GetValue(ResizableProperty);
        }

        #endregion

        #region Privates

        /// <summary>
        /// The Grid from the current template. It is null until OnLoaded and is replaced in
        /// OnApplyTemplate; every grid change checks it or assumes it is set.
        /// </summary>
        private Grid _grid;
        /// <summary>
        /// Set when a layout change arrives before the Grid is known. OnLoaded consumes it and
        /// clears it.
        /// </summary>
        private bool _updateAfterLoad;
        /// <summary>
        /// Set once OnLoaded has run a deferred rebuild. After that, OnApplyTemplate rebuilds into
        /// the new template's Grid.
        /// </summary>
        private bool _firstLoad;

        #endregion

    }
}
