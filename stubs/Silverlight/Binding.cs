// Stand-in for Silverlight: one-way data binding. The source is the templated parent (TemplateBinding) or
// the inherited DataContext; each step of the path is watched through INotifyPropertyChanged or dependency
// property changes.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class PropertyPath
    {
        public PropertyPath(string path) { Path = path ?? string.Empty; }
        public string Path { get; private set; }
    }

    /// <summary>
    /// This Binding keeps only a path. Silverlight's Binding also has a parameterless constructor
    /// and Mode, Source, ElementName, RelativeSource, Converter and FallbackValue. Nothing here
    /// reads or applies any of those, so a binding always flows one way from the DataContext or the
    /// templated parent, and no converter is ever called.
    /// </summary>
    public class Binding
    {
        public Binding(string path) { Path = new PropertyPath(path); }

        public PropertyPath Path { get; set; }
        /// <summary>From a TemplateBinding: the source is the templated parent.</summary>
        internal bool FromTemplatedParent { get; set; }
    }

    internal sealed class BindingExpression
    {
        private readonly DependencyObject _target;
        private readonly DependencyProperty _property;
        private readonly Binding _binding;
        private readonly List<Action> _unsubscribe = new List<Action>();

        private BindingExpression(DependencyObject target, DependencyProperty property, Binding binding)
        {
            _target = target;
            _property = property;
            _binding = binding;
        }

        private bool UsesDataContext { get { return !_binding.FromTemplatedParent; } }

        internal static void Attach(DependencyObject target, DependencyProperty property, Binding binding)
        {
            target.Bindings.RemoveAll(b => b._property == property);
            var expression = new BindingExpression(target, property, binding);
            target.Bindings.Add(expression);
            expression.Update();
        }

        /// <summary>Re-reads the DataContext bindings of an element and everything under it.</summary>
        internal static void RefreshTree(UIElement root)
        {
            foreach (var expression in root.Bindings.Where(b => b.UsesDataContext).ToList()) expression.Update();
            foreach (var child in root.VisualChildren) RefreshTree(child);
        }

        internal void Update()
        {
            foreach (var unsubscribe in _unsubscribe) unsubscribe();
            _unsubscribe.Clear();

            var source = _binding.FromTemplatedParent
                ? ((FrameworkElement)_target).TemplatedParent
                : _target.GetValue(FrameworkElement.DataContextProperty);
            if (source == null) return;

            var path = _binding.Path != null ? _binding.Path.Path : string.Empty;
            var value = source;
            foreach (var step in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (value == null) return;
                Watch(value, step);
                if (!TryRead(value, step, out value)) return;
            }
            if (value == null && _property.PropertyType.IsValueType) value = _property.DefaultValue;
            _target.SetValue(_property, value);
        }

        /// <summary>A path the source does not have leaves the target as it is, as Silverlight does.</summary>
        private static bool TryRead(object owner, string name, out object value)
        {
            var dp = owner is DependencyObject ? DependencyProperty.Find(owner.GetType(), name) : null;
            var property = dp == null ? owner.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance) : null;
            value = dp != null ? ((DependencyObject)owner).GetValue(dp) : property != null ? property.GetValue(owner) : null;
            return dp != null || property != null;
        }

        private void Watch(object owner, string name)
        {
            var notifying = owner as INotifyPropertyChanged;
            if (notifying != null)
            {
                PropertyChangedEventHandler handler = (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Update();
                };
                notifying.PropertyChanged += handler;
                _unsubscribe.Add(() => notifying.PropertyChanged -= handler);
            }
            var dependencyObject = owner as DependencyObject;
            if (dependencyObject != null && DependencyProperty.Find(owner.GetType(), name) != null)
            {
                Action<DependencyObject, DependencyProperty> handler = (d, dp) =>
                {
                    if (dp.Name == name) Update();
                };
                dependencyObject.EffectiveValueChanged += handler;
                _unsubscribe.Add(() => dependencyObject.EffectiveValueChanged -= handler);
            }
        }
    }
}
