using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObveNor.Silverlight.Controls.DragDrop;
using ObveNor.Silverlight.Controls.Windows;

namespace ObveNor.Silverlight.Controls
{
    /// <summary>
    /// A window: a container that floats in a layout panel, where the window manipulator drags it by its
    /// drag handle and resizes it by its resizers, or is docked in a stack panel. It is its own drag-drop
    /// data.
    /// </summary>
    [TemplatePart(Name = "DragHandle", Type = typeof(FrameworkElement))]
    public class WindowBase : ContainerBase, IWindow
    {
        private const double MinimumSize = 50;
        private bool _dragWhenLoaded;
        private GARBEBEXWindowManipulator _dockEventSource;

        public static readonly DependencyProperty VisualStateProperty =
            DependencyProperty.Register("VisualState", typeof(WindowLayoutState), typeof(WindowBase),
                                        new PropertyMetadata(WindowLayoutState.Floating, OnVisualStateChanging));

        public static readonly DependencyProperty IsDragEnabledProperty =
            DependencyProperty.Register("IsDragEnabled", typeof(bool), typeof(WindowBase), new PropertyMetadata(true));

        public static readonly DependencyProperty WindowIDProperty =
            DependencyProperty.Register("WindowID", typeof(string), typeof(WindowBase), new PropertyMetadata(null));

        public static readonly DependencyProperty CurrentContentProperty =
            DependencyProperty.Register("CurrentContent", typeof(object), typeof(WindowBase), new PropertyMetadata(null));

        public WindowLayoutState VisualState
        {
            get { return (WindowLayoutState)GetValue(VisualStateProperty); }
            set { SetValue(VisualStateProperty, value); }
        }

        public bool IsDragEnabled
        {
            get { return (bool)GetValue(IsDragEnabledProperty); }
            set { SetValue(IsDragEnabledProperty, value); }
        }

        public string WindowID
        {
            get { return (string)GetValue(WindowIDProperty); }
            set { SetValue(WindowIDProperty, value); }
        }

        public object CurrentContent
        {
            get { return GetValue(CurrentContentProperty); }
            set { SetValue(CurrentContentProperty, value); }
        }

        /// <summary>
        /// Where the window goes when it next registers with the manipulator; the offsets are used once.
        /// </summary>
        public double XOffset { get; set; }

        public double YOffset { get; set; }

        public FrameworkElement DragHandle { get; set; }

        public FrameworkElement HeightResizerTop { get; private set; }
        public FrameworkElement HeightResizerBottom { get; private set; }
        public FrameworkElement WidthResizerLeft { get; private set; }
        public FrameworkElement WidthResizerRight { get; private set; }
        public FrameworkElement ResizerTopLeft { get; private set; }
        public FrameworkElement ResizerTopRight { get; private set; }
        public FrameworkElement ResizerBottomRight { get; private set; }
        public FrameworkElement ResizerBottomLeft { get; private set; }

        public bool DragEnabled
        {
            get { return IsDragEnabled; }
        }

        public FrameworkElement DragElement
        {
            get { return this; }
        }

        /// <summary>
        /// Only a floating window resizes by its resizers; a docked one takes its cell's size.
        /// </summary>
        public bool ResizeEnabled
        {
            get { return VisualState == WindowLayoutState.Floating; }
        }

        public double MinimumWindowWidth
        {
            get { return MinimumSize; }
        }

        public double MinimumWindowHeight
        {
            get { return MinimumSize; }
        }

        public bool UsePreview
        {
            get { return false; }
        }

        public Style PreviewStyle
        {
            get { return null; }
        }

        public bool LeaveInPlace
        {
            get { return false; }
        }

        public object DragDropData
        {
            get { return this; }
        }

        public void OnDropped(IDragDropTarget target)
        {
        }

        public void OnDragStarted()
        {
        }

        public void OnDragEnded()
        {
        }

        private static void OnVisualStateChanging(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WindowBase)d).SetVisualState((WindowLayoutState)e.NewValue);
        }

        /// <summary>
        /// Shows the state (the templates name Floating "Normal"); only a floating window drags.
        /// </summary>
        protected virtual void SetVisualState(WindowLayoutState newState)
        {
            VisualStateManager.GoToState(this, newState == WindowLayoutState.Floating ? "Normal" : newState.ToString(), false);
            IsDragEnabled = newState == WindowLayoutState.Floating;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            InitializeControlReferences();
            SetVisualState(VisualState);
        }

        /// <summary>
        /// Finds the drag handle (unless one was set) and the resizers in the template.
        /// </summary>
        protected void InitializeControlReferences()
        {
            if (DragHandle == null) DragHandle = GetTemplateChild("DragHandle") as FrameworkElement;
            HeightResizerTop = GetTemplateChild("HeightResizerTop") as FrameworkElement;
            HeightResizerBottom = GetTemplateChild("HeightResizerBottom") as FrameworkElement;
            WidthResizerLeft = GetTemplateChild("WidthResizerLeft") as FrameworkElement;
            WidthResizerRight = GetTemplateChild("WidthResizerRight") as FrameworkElement;
            ResizerTopLeft = GetTemplateChild("ResizerTopLeft") as FrameworkElement;
            ResizerTopRight = GetTemplateChild("ResizerTopRight") as FrameworkElement;
            ResizerBottomRight = GetTemplateChild("ResizerBottomRight") as FrameworkElement;
            ResizerBottomLeft = GetTemplateChild("ResizerBottomLeft") as FrameworkElement;
        }

        /// <summary>
        /// After a drag of this window ends, its state follows where it now sits: docked in a stack
        /// panel, else floating.
        /// </summary>
        protected void RegisterDockEvents()
        {
            if (_dockEventSource != null || LayoutContext == null) return;
            _dockEventSource = LayoutContext.WindowManipulator;
            _dockEventSource.WindowDragComplete += WindowDragComplete;
        }

        protected void UnRegisterDockEvents()
        {
            if (_dockEventSource == null) return;
            _dockEventSource.WindowDragComplete -= WindowDragComplete;
            _dockEventSource = null;
        }

        private void WindowDragComplete(object sender, WindowManipulationEventArgs e)
        {
            if (e.Source != this || ContainerContext == null) return;
            VisualState = ContainerContext is GARBEBEXStackPanel ? WindowLayoutState.Docked : WindowLayoutState.Floating;
        }

        /// <summary>
        /// Joins the layout floating and is dragged at once, from when it is loaded there.
        /// </summary>
        internal void AddAndDrag(GARBEBEXLayoutPanel layout)
        {
            VisualState = WindowLayoutState.Floating;
            _dragWhenLoaded = true;
            layout.AddChild(this);
        }

        /// <summary>
        /// A window loaded in a layout registers once with its window manipulator.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            if (LayoutContext == null || LayoutContext.WindowManipulator == null) return;
            var manipulator = LayoutContext.WindowManipulator;
            if (!manipulator.GetRegisteredWindows().Contains(this))
            {
                // Only a floating window takes its offsets; a docked one sits in its cell.
                var docked = ContainerContext is GARBEBEXStackPanel;
                manipulator.RegisterWindow(this, docked ? 0 : XOffset, docked ? 0 : YOffset);
                XOffset = YOffset = 0;
            }
            RegisterDockEvents();
            if (!_dragWhenLoaded) return;
            _dragWhenLoaded = false;
            manipulator.ForceWindowDragState(DragHandle ?? this, new Point());
        }

        protected override void OnUnLoaded()
        {
            base.OnUnLoaded();
            UnRegisterDockEvents();
            if (LayoutContext != null && LayoutContext.WindowManipulator != null)
                LayoutContext.WindowManipulator.UnregisterWindow(this);
        }
    }
}
