// Stand-in for Silverlight: the element tree. No layout engine and no renderer: ActualWidth/Height are the
// explicit Width/Height (else 0), positions add up Canvas.Left/Top and translate transforms.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    /// <summary>
    /// Elements form a tree through parent links, with no layout pass. Sizes come only from an
    /// explicit Width and Height. Positions come from Canvas.Left/Top plus translates, summed up
    /// the parent chain, so Margin and alignment never place anything, unlike Silverlight.
    /// </summary>
    internal enum MouseEventKind { LeftButtonDown, LeftButtonUp, Move, Enter, Leave }

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty IsHitTestVisibleProperty =
            DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty RenderTransformProperty =
            DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), new PropertyMetadata(null));
        public static readonly DependencyProperty AllowDropProperty =
            DependencyProperty.Register("AllowDrop", typeof(bool), typeof(UIElement), new PropertyMetadata(false));
        public static readonly DependencyProperty RenderTransformOriginProperty =
            DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), new PropertyMetadata(new Point()));

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public bool IsHitTestVisible { get { return (bool)GetValue(IsHitTestVisibleProperty); } set { SetValue(IsHitTestVisibleProperty, value); } }
        public Transform RenderTransform { get { return (Transform)GetValue(RenderTransformProperty); } set { SetValue(RenderTransformProperty, value); } }
        public bool AllowDrop { get { return (bool)GetValue(AllowDropProperty); } set { SetValue(AllowDropProperty, value); } }
        public Point RenderTransformOrigin { get { return (Point)GetValue(RenderTransformOriginProperty); } set { SetValue(RenderTransformOriginProperty, value); } }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;

        internal UIElement VisualParent { get; private set; }
        internal bool IsLoaded { get; set; }
        /// <summary>The last state VisualStateManager moved this element to.</summary>
        internal string VisualStateName { get; set; }

        internal override DependencyObject InheritanceParent { get { return VisualParent; } }

        internal virtual IEnumerable<UIElement> VisualChildren { get { return Enumerable.Empty<UIElement>(); } }

        internal void AttachChild(UIElement child)
        {
            if (child == null || child.VisualParent == this) return;
            if (child.VisualParent != null)
                throw new InvalidOperationException("Element is already the child of another element.");
            child.VisualParent = this;
            BindingExpression.RefreshTree(child);
            LayoutManager.Touch(child);
        }

        internal void DetachChild(UIElement child)
        {
            if (child == null || child.VisualParent != this) return;
            child.VisualParent = null;
            BindingExpression.RefreshTree(child);
            LayoutManager.Leave(child);
        }

        /// <summary>This element's own move: Canvas.Left/Top plus its translate transforms.</summary>
        internal Point Offset
        {
            get
            {
                var translation = Transform.TranslationOf(RenderTransform);
                return new Point(Canvas.GetLeft(this) + translation.X, Canvas.GetTop(this) + translation.Y);
            }
        }

        internal Point RootPosition
        {
            get
            {
                double x = 0, y = 0;
                for (var e = this; e != null; e = e.VisualParent)
                {
                    var offset = e.Offset;
                    x += offset.X;
                    y += offset.Y;
                }
                return new Point(x, y);
            }
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            var mine = RootPosition;
            var theirs = visual != null ? visual.RootPosition : new Point();
            // Only the difference between the two summed offsets comes back, as a translate, so a
            // rotated ancestor is not accounted for, unlike Silverlight.
            return new TranslateTransform { X = mine.X - theirs.X, Y = mine.Y - theirs.Y };
        }

        /// <summary>Runs the element's own override, then its handlers, stopping once the event is handled.</summary>
        internal void RaiseMouse(MouseEventKind kind, MouseEventArgs e)
        {
            // Nothing bubbles to VisualParent here. In Silverlight, MouseLeftButtonDown,
            // MouseLeftButtonUp and MouseMove route up the tree.
            OnMouse(kind, e);
            Delegate handlers = null;
            switch (kind)
            {
                case MouseEventKind.LeftButtonDown: handlers = MouseLeftButtonDown; break;
                case MouseEventKind.LeftButtonUp: handlers = MouseLeftButtonUp; break;
                case MouseEventKind.Move: handlers = MouseMove; break;
                case MouseEventKind.Enter: handlers = MouseEnter; break;
                case MouseEventKind.Leave: handlers = MouseLeave; break;
            }
            if (handlers == null) return;
            foreach (var handler in handlers.GetInvocationList())
            {
                if (IsHandled(e)) return;
                handler.DynamicInvoke(this, e);
            }
        }

        internal static bool IsHandled(MouseEventArgs e)
        {
            var button = e as MouseButtonEventArgs;
            return button != null && button.Handled;
        }

        internal virtual void OnMouse(MouseEventKind kind, MouseEventArgs e) { }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MarginProperty =
            DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty HorizontalAlignmentProperty =
            DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty =
            DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty TagProperty =
            DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));
        public static readonly DependencyProperty DataContextProperty =
            DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(FrameworkElement), new PropertyMetadata(null));
        public static readonly DependencyProperty StyleProperty =
            DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(null));

        static FrameworkElement()
        {
            DataContextProperty.Inherits = true;
        }

        private readonly List<EventHandler> _layoutUpdated = new List<EventHandler>();

        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); } set { SetValue(HorizontalAlignmentProperty, value); } }
        public VerticalAlignment VerticalAlignment { get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); } set { SetValue(VerticalAlignmentProperty, value); } }
        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public object Tag { get { return GetValue(TagProperty); } set { SetValue(TagProperty, value); } }
        public object DataContext { get { return GetValue(DataContextProperty); } set { SetValue(DataContextProperty, value); } }
        /// <summary>Panels, controls, borders and drop-zone hot spots all take a background here.</summary>
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Style Style { get { return (Style)GetValue(StyleProperty); } set { SetValue(StyleProperty, value); } }
        /// <summary>
        /// Cursor is a plain property here, not a dependency property as in Silverlight, so style
        /// values set through SetStyleValues cannot reach it.
        /// </summary>
        public Cursor Cursor { get; set; }

        /// <summary>
        /// Gives Width when it is set, else 0. Silverlight reports the size measured by layout, so
        /// an element sized by stretching or by its content gives 0 here.
        /// </summary>
        public virtual double ActualWidth { get { return double.IsNaN(Width) ? 0 : Width; } }
        public virtual double ActualHeight { get { return double.IsNaN(Height) ? 0 : Height; } }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        /// <summary>Raised after every layout pass of the host while this element is on screen.</summary>
        public event EventHandler LayoutUpdated
        {
            add
            {
                _layoutUpdated.Add(value);
                LayoutManager.ListenToLayout(this);
            }
            remove { _layoutUpdated.Remove(value); }
        }

        /// <summary>The names a XAML file or a template gave, kept on its root.</summary>
        internal Dictionary<string, object> NameScope { get; set; }
        internal FrameworkElement TemplatedParent { get; set; }

        public object FindName(string name)
        {
            object found;
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                var scope = (e as FrameworkElement) != null ? ((FrameworkElement)e).NameScope : null;
                if (scope != null && scope.TryGetValue(name, out found)) return found;
            }
            return null;
        }

        internal bool HasLayoutListeners { get { return _layoutUpdated.Count > 0; } }

        internal void RaiseLayoutUpdated()
        {
            foreach (var handler in _layoutUpdated.ToList()) handler(this, EventArgs.Empty);
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null) Loaded(this, new RoutedEventArgs());
        }

        internal void RaiseUnloaded()
        {
            if (Unloaded != null) Unloaded(this, new RoutedEventArgs());
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == DataContextProperty) BindingExpression.RefreshTree(this);
            else if (e.Property == StyleProperty)
            {
                var style = e.NewValue as Style;
                SetStyleValues(style != null ? style.Values : Enumerable.Empty<KeyValuePair<DependencyProperty, object>>());
            }
        }
    }
}
