// Stand-in for Silverlight: the controls and panels the project's code and XAML use. A Control's template
// comes from its Style (or its default style in its assembly's Themes/generic.xaml, found by
// DefaultStyleKey) and is applied when the control joins the tree under the root visual.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical = 0, Horizontal = 1 }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty =
            DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), new PropertyMetadata(null));
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(11.0));

        private bool _defaultStyleApplied;
        private Dictionary<string, object> _templateNames = new Dictionary<string, object>();

        public ControlTemplate Template { get { return (ControlTemplate)GetValue(TemplateProperty); } set { SetValue(TemplateProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        protected object DefaultStyleKey { get; set; }

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        internal UIElement TemplateRoot { get; private set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return TemplateRoot != null ? new[] { TemplateRoot } : Enumerable.Empty<UIElement>(); }
        }

        /// <summary>Applies the default style once, then the template if there is one and none is applied.</summary>
        internal virtual void EnsureTemplate()
        {
            if (!_defaultStyleApplied)
            {
                _defaultStyleApplied = true;
                var key = DefaultStyleKey as Type;
                var style = Style == null && key != null ? Themes.DefaultStyle(key) : null;
                if (style != null) SetStyleValues(style.Values);
            }
            if (TemplateRoot == null && Template != null)
            {
                var names = new Dictionary<string, object>();
                var root = (UIElement)Template.Instantiate(this, names);
                _templateNames = names;
                TemplateRoot = root;
                AttachChild(root);
                OnApplyTemplate();
            }
        }

        public virtual void OnApplyTemplate() { }

        protected DependencyObject GetTemplateChild(string childName)
        {
            object child;
            return _templateNames.TryGetValue(childName, out child) ? child as DependencyObject : null;
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsEnabledProperty && IsEnabledChanged != null) IsEnabledChanged(this, e);
            if (e.Property == TemplateProperty && TemplateRoot != null)
            {
                DetachChild(TemplateRoot);
                TemplateRoot = null;
                EnsureTemplate();
            }
        }

        internal override void OnMouse(MouseEventKind kind, MouseEventArgs e)
        {
            switch (kind)
            {
                case MouseEventKind.LeftButtonDown: OnMouseLeftButtonDown((MouseButtonEventArgs)e); break;
                case MouseEventKind.LeftButtonUp: OnMouseLeftButtonUp((MouseButtonEventArgs)e); break;
                case MouseEventKind.Enter: OnMouseEnter(e); break;
                case MouseEventKind.Leave: OnMouseLeave(e); break;
            }
        }

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnMouseEnter(MouseEventArgs e) { }
        protected virtual void OnMouseLeave(MouseEventArgs e) { }
    }

    /// <summary>
    /// Content gets onto the screen only through a template that presents it, and no default
    /// template is supplied unless DefaultStyleKey finds one. Silverlight's ContentControl and
    /// Button come with built-in default templates that hold a ContentPresenter.
    /// </summary>
    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null));

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null));

        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return Content != null ? new[] { Content } : Enumerable.Empty<UIElement>(); }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property != ContentProperty) return;
            DetachChild(e.OldValue as UIElement);
            AttachChild(e.NewValue as UIElement);
        }
    }

    public sealed class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement _owner;
        internal UIElementCollection(UIElement owner) { _owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            if (item.VisualParent != null) throw new InvalidOperationException("Element is already the child of another element.");
            _owner.AttachChild(item);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _owner.DetachChild(item);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items) _owner.DetachChild(item);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        private readonly UIElementCollection _children;

        public Panel() { _children = new UIElementCollection(this); }

        public UIElementCollection Children { get { return _children; } }

        internal override IEnumerable<UIElement> VisualChildren { get { return _children.ToList(); } }
    }

    /// <summary>
    /// Unlike Silverlight's StackPanel, this one has no Orientation property and arranges nothing.
    /// It only keeps its children in the tree.
    /// </summary>
    public class StackPanel : Panel { }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty =
            DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty =
            DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ZIndexProperty =
            DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0));

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
        public static int GetZIndex(UIElement element) { return (int)element.GetValue(ZIndexProperty); }
        public static void SetZIndex(UIElement element, int value) { element.SetValue(ZIndexProperty, value); }
    }

    /// <summary>A row or column belongs to one grid at a time.</summary>
    public abstract class DefinitionBase : DependencyObject
    {
        internal Grid Owner { get; set; }
    }

    public sealed class RowDefinition : DefinitionBase
    {
        public RowDefinition() { Height = new GridLength(1, GridUnitType.Star); }
        /// <summary>
        /// Height is a plain property here. In Silverlight it is backed by
        /// RowDefinition.HeightProperty, so it can be styled, bound and watched for changes.
        /// </summary>
        public GridLength Height { get; set; }
    }

    public sealed class ColumnDefinition : DefinitionBase
    {
        public ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star); }
        public GridLength Width { get; set; }
    }

    public sealed class DefinitionCollection<T> : Collection<T> where T : DefinitionBase
    {
        private readonly Grid _owner;
        internal DefinitionCollection(Grid owner) { _owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            if (item.Owner != null) throw new ArgumentException("Value does not fall within the expected range.");
            item.Owner = _owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this) item.Owner = null;
            base.ClearItems();
        }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty =
            DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty RowSpanProperty =
            DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty =
            DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public Grid()
        {
            RowDefinitions = new DefinitionCollection<RowDefinition>(this);
            ColumnDefinitions = new DefinitionCollection<ColumnDefinition>(this);
        }

        public DefinitionCollection<RowDefinition> RowDefinitions { get; private set; }
        public DefinitionCollection<ColumnDefinition> ColumnDefinitions { get; private set; }

        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty BorderBrushProperty =
            DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), new PropertyMetadata(new Thickness()));

        private UIElement _child;

        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }

        public UIElement Child
        {
            get { return _child; }
            set
            {
                DetachChild(_child);
                _child = value;
                AttachChild(value);
            }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _child != null ? new[] { _child } : Enumerable.Empty<UIElement>(); }
        }
    }

    /// <summary>Its size comes from its text: half the font size a character wide, 4/3 of it high.</summary>
    [ContentProperty("Text")]
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(11.0));

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }

        /// <summary>
        /// Silverlight measures the rendered glyphs, but this stub estimates the size. For example,
        /// "Menu" at the default size of 11 comes out 4 × 11 / 2 = 22 wide and 11 × 4 / 3 ≈ 14.67
        /// high.
        /// </summary>
        public override double ActualWidth { get { return double.IsNaN(Width) ? (Text ?? "").Length * FontSize / 2 : Width; } }
        public override double ActualHeight { get { return double.IsNaN(Height) ? FontSize * 4 / 3 : Height; } }
    }

    /// <summary>Raises Click and runs its Command when the left button is released on it after a press.</summary>
    public class Button : ContentControl
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(Button), new PropertyMetadata(null));

        private bool _pressed;

        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }

        public event RoutedEventHandler Click;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _pressed = true;
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (!_pressed) return;
            _pressed = false;
            e.Handled = true;
            if (Click != null) Click(this, new RoutedEventArgs());
            // The command always receives null here. Silverlight's Button passes its
            // CommandParameter and also follows CanExecuteChanged to enable or disable itself.
            if (Command != null && Command.CanExecute(null)) Command.Execute(null);
        }
    }

    public sealed class ItemCollection : ObservableCollection<object> { }

    /// <summary>Shows its items in a StackPanel: UI elements as they are, other items through ItemTemplate
    /// (with the item as DataContext) or as a TextBlock of their text.</summary>
    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null));
        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(null));

        private readonly ItemCollection _items = new ItemCollection();
        private StackPanel _host;

        public ItemsControl() { _items.CollectionChanged += ItemsChanged; }

        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public ItemCollection Items { get { return _items; } }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _host != null ? new UIElement[] { _host } : base.VisualChildren; }
        }

        internal override void EnsureTemplate()
        {
            base.EnsureTemplate();
            // Once a template is applied, no items panel is made, so the items do not appear at
            // all. In Silverlight, an ItemsPresenter in the template shows them in the ItemsPanel.
            if (_host != null || TemplateRoot != null) return;
            _host = new StackPanel();
            Regenerate();
            AttachChild(_host);
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ItemsSourceProperty)
            {
                var oldSource = e.OldValue as INotifyCollectionChanged;
                if (oldSource != null) oldSource.CollectionChanged -= SourceChanged;
                var newSource = e.NewValue as INotifyCollectionChanged;
                if (newSource != null) newSource.CollectionChanged += SourceChanged;
                SourceChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            else if (e.Property == ItemTemplateProperty) Regenerate();
        }

        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++) _items.Insert(e.NewStartingIndex + i, e.NewItems[i]);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++) _items.RemoveAt(e.OldStartingIndex);
                    break;
                default:
                    _items.Clear();
                    if (ItemsSource != null) foreach (var item in ItemsSource.Cast<object>().ToList()) _items.Add(item);
                    break;
            }
        }

        private void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_host == null) return;
            if (e.Action == NotifyCollectionChangedAction.Add)
                for (int i = 0; i < e.NewItems.Count; i++) _host.Children.Insert(e.NewStartingIndex + i, ContainerFor(e.NewItems[i]));
            else if (e.Action == NotifyCollectionChangedAction.Remove)
                for (int i = 0; i < e.OldItems.Count; i++) _host.Children.RemoveAt(e.OldStartingIndex);
            else Regenerate();
        }

        private void Regenerate()
        {
            if (_host == null) return;
            _host.Children.Clear();
            foreach (var item in _items) _host.Children.Add(ContainerFor(item));
        }

        private UIElement ContainerFor(object item)
        {
            if (ItemTemplate != null)
            {
                var root = (FrameworkElement)ItemTemplate.LoadContent();
                root.DataContext = item;
                return root;
            }
            return item as UIElement ?? new TextBlock { Text = item != null ? item.ToString() : string.Empty };
        }
    }

    /// <summary>
    /// This ListBox adds nothing to ItemsControl. Silverlight's ListBox also has selection, with
    /// SelectedItem, SelectedIndex and SelectionChanged, and wraps each item in a ListBoxItem.
    /// </summary>
    public class ListBox : ItemsControl { }

    /// <summary>Shows its Content: a UI element as it is, anything else as a TextBlock of its text.</summary>
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(null));

        private UIElement _child;

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { return _child != null ? new[] { _child } : Enumerable.Empty<UIElement>(); }
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property != ContentProperty) return;
            DetachChild(_child);
            _child = e.NewValue as UIElement ?? (e.NewValue != null ? new TextBlock { Text = e.NewValue.ToString() } : null);
            AttachChild(_child);
        }
    }

    /// <summary>
    /// Only the ShowsPreview flag is kept. Silverlight's GridSplitter resizes the neighbouring rows
    /// or columns when it is dragged, and nothing here does that.
    /// </summary>
    public class GridSplitter : Control
    {
        public static readonly DependencyProperty ShowsPreviewProperty =
            DependencyProperty.Register("ShowsPreview", typeof(bool), typeof(GridSplitter), new PropertyMetadata(false));

        public bool ShowsPreview { get { return (bool)GetValue(ShowsPreviewProperty); } set { SetValue(ShowsPreviewProperty, value); } }
    }

    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }
}

namespace System.Windows
{
    using System.Xml.Linq;

    /// <summary>XAML kept as read, made into elements for each control or item that uses it.</summary>
    public abstract class FrameworkTemplate : DependencyObject
    {
        internal XElement Content { get; set; }
        internal XamlParser Parser { get; set; }

        internal DependencyObject Instantiate(FrameworkElement templatedParent, Dictionary<string, object> names)
        {
            return Parser.CreateTemplateContent(Content, templatedParent, names);
        }
    }

    public sealed class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent() { return Instantiate(null, new Dictionary<string, object>()); }
    }

    public sealed class Setter
    {
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    public sealed class SetterBaseCollection : List<Setter> { }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        private readonly SetterBaseCollection _setters = new SetterBaseCollection();
        public Type TargetType { get; set; }
        public SetterBaseCollection Setters { get { return _setters; } }

        internal IEnumerable<KeyValuePair<DependencyProperty, object>> Values
        {
            get { return _setters.Select(s => new KeyValuePair<DependencyProperty, object>(s.Property, s.Value)); }
        }
    }

    /// <summary>
    /// This is a bare dictionary. Silverlight's ResourceDictionary is a DependencyObject that also
    /// supports MergedDictionaries and Source.
    /// </summary>
    public sealed class ResourceDictionary : Dictionary<object, object> { }

    public static class VisualStateManager
    {
        /// <summary>
        /// This stub only records the state name and always returns true. Silverlight looks the
        /// state up in the control template's visual state groups, runs its storyboards, and
        /// returns false when no such state exists.
        /// </summary>
        public static bool GoToState(Controls.Control control, string stateName, bool useTransitions)
        {
            control.VisualStateName = stateName;
            return true;
        }
    }
}

namespace Microsoft.Expression.Interactivity.Core
{
    using System.Windows;

    /// <summary>Stand-in for Blend's state manager: records the state on the element.</summary>
    public static class ExtendedVisualStateManager
    {
        /// <summary>
        /// This stub only records the name on the element and always returns true. Blend's version
        /// looks up the state in the element's visual state groups, applies it, and returns false
        /// when it finds none.
        /// </summary>
        public static bool GoToElementState(FrameworkElement stateGroupsRoot, string stateName, bool useTransitions)
        {
            stateGroupsRoot.VisualStateName = stateName;
            return true;
        }
    }
}
