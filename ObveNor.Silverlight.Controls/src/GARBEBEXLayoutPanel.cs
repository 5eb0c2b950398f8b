using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Markup;
using ObveNor.Silverlight.Controls.Windows;
using ObveNor.Silverlight.Controls.DragDrop;

namespace ObveNor.Silverlight.Controls
{
    [ContentProperty("Children")]
    public sealed class GARBEBEXLayoutPanel : ContainerBase
    {
        #region static fields

        /// <summary>
        /// Static, so the set is shared by every panel instance and keeps its members alive for the
        /// life of the application domain.
        /// </summary>
        private static readonly HashSet<ControlBase> PersistentRegistry = new HashSet<ControlBase>();

        #endregion

        #region constructors

        public GARBEBEXLayoutPanel()
        {
            DefaultStyleKey = typeof(GARBEBEXLayoutPanel);
            // Hooked here because the root visual cannot be searched from the constructor.
            LayoutUpdated += GARBEBEXLayoutPanelLayoutUpdated;
        }

        /// <summary>
        /// Called when [layout updated].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void GARBEBEXLayoutPanelLayoutUpdated(object sender, EventArgs e)
        {
            // Detaching first makes this run only on the first layout pass, when the visual tree
            // and the application root visual exist; later passes would otherwise rebuild nothing
            // but still pay the lookup.
            LayoutUpdated -= GARBEBEXLayoutPanelLayoutUpdated;
            InitWindowManipulatorService();
        }

        #endregion

        #region static properties

        /// <summary>
        /// Gets the persistent control registry.
        /// </summary>
        /// <value>The persistent control registry.</value>
        public static HashSet<ControlBase> PersistentControlRegistry
        {
            get { return PersistentRegistry; }
        }

        #endregion

        #region GARBEBEXMenuStrip support

        #region GARBEBEXMenuStripContext -- dependency property

        /// <summary>
        /// GARBEBEXMenuStripContext dependency property, used to hold a reference to a GARBEBEXMenuStrip.
        /// </summary>
        public static readonly DependencyProperty GARBEBEXMenuStripContextProperty =
            DependencyProperty.Register("GARBEBEXMenuStripContext", typeof(GARBEBEXMenuStrip), typeof(GARBEBEXLayoutPanel), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the list of menu items for the context menu.
        /// </summary>
        /// <value>The list of menu items for the context menu.</value>
        public GARBEBEXMenuStrip GARBEBEXMenuStripContext
        {
            get { return (GARBEBEXMenuStrip)GetValue(GARBEBEXMenuStripContextProperty); }
            set { SetValue(GARBEBEXMenuStripContextProperty, value); }
        }

        #endregion

        #endregion

        #region LiquidThemeUri -- dependency property

        /// <summary>
        /// LiquidThemeUri dependency property.
        /// </summary>
        public static readonly DependencyProperty LiquidThemeUriProperty =
            DependencyProperty.Register("LiquidThemeUri", typeof(Uri), typeof(GARBEBEXLayoutPanel),
            new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the LiquidThemeUri value.
        /// </summary>
        /// <value>The value for LiquidThemeUri.</value>
        public Uri LiquidThemeUri
        {
            get { return (Uri)GetValue(LiquidThemeUriProperty); }
            set { SetValue(LiquidThemeUriProperty, value); }
        }

        #endregion

        #region AllowDocking -- dependency property

        /// <summary>
        /// AllowDocking dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowDockingProperty =
            DependencyProperty.Register("AllowDocking", typeof(bool), typeof(GARBEBEXLayoutPanel),
            new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets the AllowDocking value.
        /// </summary>
        /// <value>The value for AllowDocking.</value>
        public bool AllowDocking
        {
            get { return (bool)GetValue(AllowDockingProperty); }
            set { SetValue(AllowDockingProperty, value); }
        }

        #endregion

        #region private fields

        private Panel _rootVisual;
        private GARBEBEXWindowManipulator _windowManipulator;

        #endregion

        #region private proeprties

        internal Panel RootVisual
        {
            get { return _rootVisual; }
            private set { _rootVisual = value; }
        }

        internal GARBEBEXWindowManipulator WindowManipulator
        {
            get { return _windowManipulator; }
            private set { _windowManipulator = value; }
        }

        /// <summary>
        /// Inits the window manipulator service.
        /// </summary>
        private void InitWindowManipulatorService()
        {
            //create a new manipulator
            if (WindowManipulator != null) return;
            // The window manager is created once; a second call returns early because
            // WindowManipulator is already set.
            RootVisual = SilverlightHelpers.FindElement<Panel>(Application.Current.RootVisual);
            if (RootVisual == null)
            {
                // Falls back to the nearest Panel ancestor of this control when the application
                // root holds none.
                RootVisual = SilverlightHelpers.FindParentByType<Panel>(this);
            }
            // Without a panel there is nowhere to host dragged windows or drop targets, so startup
            // fails loudly instead of leaving WindowManipulator null.
            if (RootVisual == null) throw new Exception("rootVisual not found");
            WindowManipulator = new GARBEBEXWindowManipulator(RootVisual);
        }

        #endregion

        #region methods

        /// <summary>
        /// Sets the drop target visibility.
        /// </summary>
        /// <param name="visibility">The visibility.</param>
        public void SetDropTargetVisibility(Visibility visibility)
        {
            // Throws if called before the first layout pass, since WindowManipulator is only set
            // there.
            WindowManipulator.ShowDropTargets = visibility == Visibility.Visible;
        }

        /// <summary>
        /// Debugs the tree.
        /// </summary>
        /// <param name="header">The message to be displayed in the log.</param>
        /// <param name="clear">If true, previous debug messages will be removed.</param>
        internal void DebugTree(string header, bool clear)
        {
            if (clear) Logger.Clear();
            Logger.AddEntry("", "Tree Dump: " + header);

            // Walks the tree depth first from this panel, one log line per control.
            DebugTreeInternal("", this);

            Logger.AddEntry("", "");
        }

        /// <summary>
        /// Debugs the tree internal.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="control">The control.</param>
        private static void DebugTreeInternal(string prefix, ControlBase control)
        {
            // Controls that are not containers report zero children; a missing ContainerContext is
            // logged as "undefined".
            Logger.AddEntry("", prefix + control.GetType().Name + " (Parent: " + (control.ContainerContext != null ? control.ContainerContext.GetType().Name : "undefined") + ") (Children: " + ((control is ContainerBase withChildren) ? withChildren.Children.Count : 0) + ")");

            if (control is ContainerBase container && container.Children.Count > 0)
            {
                foreach (var c in container.Children)
                {
                    // Each level adds six dots, so depth 2 gets twelve dots of indent.
                    DebugTreeInternal(prefix + "......", c);
                }
            }
        }

        #endregion

        #region overriden methods

        /// <summary>
        /// Called when [collection changed].
        /// </summary>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Removed windows are unregistered before the base handler runs, so the manager stops
            // tracking them while they leave the collection; non-window items are skipped.
            if (e.OldItems != null)
            {
                foreach (WindowBase window in (from cc in e.OldItems.OfType<object>()
                                               let w = cc as WindowBase
                                               where w != null
                                               select cc))
                {
                    WindowManipulator.UnregisterWindow(window);
                }
            }

            if (e.NewItems != null)
            {
                // A menu strip in the added items rejects the whole change before the base class
                // sees it, so none of the batch is added.
                if (e.NewItems.OfType<GARBEBEXMenuStrip>().Any()) throw new GARBEBEXControlException("GARBEBEXMenuStrip cannot be part of the main content collection.  Add it in the GARBEBEXLayoutPanel.GARBEBEXMenuStrip property.");
            }

            base.OnCollectionChanged(e);
        }

        #endregion
    }
}
