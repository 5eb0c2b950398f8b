// Stand-in for Silverlight: dependency properties (defaults, local and style values, change callbacks,
// attached properties). Only what the project's code and XAML call.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Data;

namespace System.Windows
{
    /// <summary>
    /// Values resolve local first, then style, then the visual parent for inheriting properties,
    /// then the registered default. Each change in the effective value runs the element's own hook,
    /// then the metadata callback, then EffectiveValueChanged, in that order.
    /// </summary>
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public sealed class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public sealed class DependencyProperty
    {
        private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata;
            var value = metadata != null ? metadata.DefaultValue : null;
            DefaultValue = value == null && propertyType.IsValueType ? Activator.CreateInstance(propertyType) : value;
        }

        internal string Name { get; private set; }
        internal Type PropertyType { get; private set; }
        internal Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }
        internal bool Inherits { get; set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, typeMetadata);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, defaultMetadata);
        }

        internal object DefaultValue { get; private set; }

        public PropertyMetadata GetMetadata(Type forType)
        {
            // Ignores forType and returns fresh metadata holding only the default, so its
            // PropertyChangedCallback is null. Silverlight returns the registered metadata,
            // callback included.
            return new PropertyMetadata(DefaultValue);
        }

        /// <summary>Finds the property named <paramref name="name"/> on a type or its bases (its NameProperty field).</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            var field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field != null ? field.GetValue(null) as DependencyProperty : null;
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _local = new Dictionary<DependencyProperty, object>();
        private Dictionary<DependencyProperty, object> _styled;
        internal readonly List<BindingExpression> Bindings = new List<BindingExpression>();

        /// <summary>Raised after any property's effective value changed; bindings and templates listen.</summary>
        internal event Action<DependencyObject, DependencyProperty> EffectiveValueChanged;

        internal virtual DependencyObject InheritanceParent { get { return null; } }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (_local.TryGetValue(dp, out value)) return value;
            if (_styled != null && _styled.TryGetValue(dp, out value)) return value;
            if (dp.Inherits)
            {
                var parent = InheritanceParent;
                if (parent != null) return parent.GetValue(dp);
            }
            return dp.DefaultValue;
        }

        internal bool HasLocalValue(DependencyProperty dp) { return _local.ContainsKey(dp); }

        public void SetValue(DependencyProperty dp, object value)
        {
            var old = GetValue(dp);
            // The value is stored without checking it against the property type. Silverlight
            // throws ArgumentException for a value of the wrong type.
            _local[dp] = value;
            Changed(dp, old);
        }

        internal void SetStyleValues(IEnumerable<KeyValuePair<DependencyProperty, object>> values)
        {
            var styled = new Dictionary<DependencyProperty, object>();
            foreach (var pair in values) styled[pair.Key] = pair.Value;
            var before = (_styled ?? styled).Keys.Union(styled.Keys).ToDictionary(dp => dp, GetValue);
            _styled = styled;
            foreach (var pair in before) Changed(pair.Key, pair.Value);
        }

        private void Changed(DependencyProperty dp, object oldValue)
        {
            var newValue = GetValue(dp);
            if (Equals(oldValue, newValue)) return;
            var args = new DependencyPropertyChangedEventArgs(dp, oldValue, newValue);
            OnPropertyChanged(args);
            if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, args);
            if (EffectiveValueChanged != null) EffectiveValueChanged(this, dp);
        }

        /// <summary>The stand-in's own reaction to a change (re-parenting content, regenerating items).</summary>
        internal virtual void OnPropertyChanged(DependencyPropertyChangedEventArgs e) { }
    }
}
