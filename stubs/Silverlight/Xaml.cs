// Stand-in for Silverlight: XAML read at run time (XamlReader.Load, Application.LoadComponent, templates and
// the default styles of Themes/generic.xaml). Handles what the project's XAML uses: elements and x:Name,
// property elements, attached properties, content properties, event handlers, {Binding},
// {TemplateBinding} and the attribute conversions below.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    internal sealed class XamlParser
    {
        private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly Dictionary<string, Type> PresentationTypes = typeof(XamlParser).Assembly.GetExportedTypes()
            .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());

        private readonly Assembly _localAssembly;
        private readonly object _component;
        private Dictionary<string, object> _names;
        private FrameworkElement _templatedParent;
        private Type _styleTargetType;

        private XamlParser(Assembly localAssembly, object component)
        {
            _localAssembly = localAssembly;
            _component = component;
        }

        /// <summary>Reads a whole document; with a component, the root element's content goes onto it.</summary>
        internal static object Load(XElement root, Assembly localAssembly, object component)
        {
            var parser = new XamlParser(localAssembly, component) { _names = new Dictionary<string, object>() };
            object result;
            if (component != null)
            {
                parser.Fill(component, root);
                result = component;
            }
            else result = parser.Create(root);
            var element = result as FrameworkElement;
            if (element != null) element.NameScope = parser._names;
            return result;
        }

        internal static XElement ReadResource(Assembly assembly, string path)
        {
            var name = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => string.Equals(n, path.TrimStart('/'), StringComparison.OrdinalIgnoreCase));
            if (name == null) return null;
            using (var stream = assembly.GetManifestResourceStream(name))
                return XDocument.Load(stream).Root;
        }

        internal DependencyObject CreateTemplateContent(XElement content, FrameworkElement templatedParent, Dictionary<string, object> names)
        {
            var parser = new XamlParser(_localAssembly, null) { _names = names, _templatedParent = templatedParent };
            return (DependencyObject)parser.Create(content);
        }

        private object Create(XElement element)
        {
            var type = ResolveType(element.Name);
            if (typeof(FrameworkTemplate).IsAssignableFrom(type))
            {
                var template = (FrameworkTemplate)Activator.CreateInstance(type);
                template.Content = element.Elements().FirstOrDefault();
                template.Parser = this;
                var targetType = element.Attribute("TargetType");
                if (targetType != null && template is ControlTemplate)
                    ((ControlTemplate)template).TargetType = ResolveTypeName(targetType.Value, element);
                return template;
            }
            var instance = Activator.CreateInstance(type);
            var frameworkElement = instance as FrameworkElement;
            if (frameworkElement != null) frameworkElement.TemplatedParent = _templatedParent;
            Fill(instance, element);
            return instance;
        }

        private void Fill(object instance, XElement element)
        {
            var type = instance.GetType();
            var outerStyleTarget = _styleTargetType;
            var attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration)
                .OrderBy(a => a.Name.LocalName == "TargetType" || a.Name.LocalName == "Property" ? 0 : 1).ToList();
            foreach (var attribute in attributes)
            {
                if (attribute.Name.NamespaceName == XamlNamespace)
                {
                    if (attribute.Name.LocalName == "Name") SetName(instance, attribute.Value);
                    continue;
                }
                if (attribute.Name.LocalName.Contains("."))
                {
                    SetAttached((DependencyObject)instance, attribute.Name.LocalName, attribute.Value, element);
                    continue;
                }
                if (instance is Style && attribute.Name.LocalName == "TargetType")
                {
                    ((Style)instance).TargetType = _styleTargetType = ResolveTypeName(attribute.Value, element);
                    continue;
                }
                if (instance is Setter && attribute.Name.LocalName == "Property")
                {
                    ((Setter)instance).Property = DependencyProperty.Find(_styleTargetType, attribute.Value);
                    continue;
                }
                if (attribute.Name.LocalName == "Name") SetName(instance, attribute.Value);
                var eventInfo = type.GetEvent(attribute.Name.LocalName);
                if (eventInfo != null) HookEvent(instance, eventInfo, attribute.Value);
                else SetMember(instance, attribute.Name.LocalName, attribute.Value);
            }

            foreach (var child in element.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot >= 0) SetPropertyElement(instance, child.Name.LocalName.Substring(dot + 1), child);
                else AddContent(instance, Create(child));
            }
            _styleTargetType = outerStyleTarget;
        }

        private void SetName(object instance, string name)
        {
            var element = instance as FrameworkElement;
            if (element != null) element.Name = name;
            _names[name] = instance;
        }

        private void HookEvent(object instance, EventInfo eventInfo, string handlerName)
        {
            var method = _component != null
                ? _component.GetType().GetMethod(handlerName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                : null;
            if (method == null) throw new InvalidOperationException("Event handler '" + handlerName + "' not found.");
            eventInfo.AddEventHandler(instance, Delegate.CreateDelegate(eventInfo.EventHandlerType, _component, method));
        }

        private void SetAttached(DependencyObject instance, string ownerAndName, string value, XElement context)
        {
            var parts = ownerAndName.Split('.');
            var owner = ResolveTypeName(parts[0], context);
            var dp = DependencyProperty.Find(owner, parts[1]);
            if (dp == null)
                throw new InvalidOperationException("Unknown attached property " + ownerAndName + ".");
            SetValue(instance, dp, value);
        }

        private static void SetMember(object instance, string name, object value)
        {
            var dependencyObject = instance as DependencyObject;
            var dp = dependencyObject != null ? DependencyProperty.Find(instance.GetType(), name) : null;
            if (dp != null)
            {
                SetValue(dependencyObject, dp, value);
                return;
            }
            var property = instance.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null) throw new InvalidOperationException("Unknown member " + instance.GetType().Name + "." + name + ".");
            if (value is string && property.PropertyType != typeof(string) && property.PropertyType != typeof(object))
                value = ConvertText((string)value, property.PropertyType);
            var list = property.GetValue(instance) as IList;
            if (list != null && property.GetSetMethod() == null) list.Add(value);
            else property.SetValue(instance, value);
        }

        private static void SetValue(DependencyObject instance, DependencyProperty dp, object value)
        {
            var text = value as string;
            // A value that starts with "{}" is kept whole here, prefix included, and is set as
            // plain text; Silverlight's XAML reader drops the "{}" escape and keeps only the text
            // after it.
            if (text != null && text.StartsWith("{") && !text.StartsWith("{}")) value = ParseMarkup(text);
            var binding = value as Binding;
            if (binding != null)
            {
                BindingExpression.Attach(instance, dp, binding);
                return;
            }
            if (value is string && dp.PropertyType != typeof(string) && dp.PropertyType != typeof(object))
                value = ConvertText((string)value, dp.PropertyType);
            instance.SetValue(dp, value);
        }

        private void SetPropertyElement(object instance, string name, XElement propertyElement)
        {
            var values = propertyElement.Elements().Select(Create).ToList();
            var property = instance.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (instance is Setter && name == "Value")
            {
                ((Setter)instance).Value = values.Single();
                return;
            }
            var list = property != null && property.GetSetMethod() == null ? property.GetValue(instance) as IList : null;
            if (list != null)
            {
                foreach (var value in values) list.Add(value);
                return;
            }
            SetMember(instance, name, values.Single());
        }

        private void AddContent(object instance, object value)
        {
            var dictionary = instance as ResourceDictionary;
            if (dictionary != null)
            {
                // Entries are keyed by the Style's TargetType, and x:Key is ignored, so content
                // that is not a Style fails the cast; Silverlight keys resources by x:Key and uses
                // a Style's TargetType only when no key is given.
                dictionary[((Style)value).TargetType] = value;
                return;
            }
            SetMember(instance, ContentPropertyOf(instance.GetType()), value);
        }

        private static string ContentPropertyOf(Type type)
        {
            var attribute = type.GetCustomAttributes(typeof(ContentPropertyAttribute), true).Cast<ContentPropertyAttribute>().FirstOrDefault();
            if (attribute == null) throw new InvalidOperationException(type.Name + " takes no content.");
            return attribute.Name;
        }

        private Type ResolveType(XName name)
        {
            Type type = null;
            if (name.NamespaceName == PresentationNamespace) PresentationTypes.TryGetValue(name.LocalName, out type);
            else if (name.NamespaceName.StartsWith("clr-namespace:"))
            {
                var parts = name.NamespaceName.Substring("clr-namespace:".Length).Split(';');
                var assembly = parts.Length > 1 ? Assembly.Load(parts[1].Substring(parts[1].IndexOf('=') + 1)) : _localAssembly;
                type = assembly.GetType(parts[0] + "." + name.LocalName);
            }
            if (type == null) throw new InvalidOperationException("Unknown XAML type " + name + ".");
            return type;
        }

        private Type ResolveTypeName(string qualifiedName, XElement context)
        {
            var colon = qualifiedName.IndexOf(':');
            var ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qualifiedName.Substring(0, colon));
            return ResolveType(ns + qualifiedName.Substring(colon + 1));
        }

        /// <summary>Reads {Binding}, {Binding Path} and {TemplateBinding Property}.</summary>
        private static Binding ParseMarkup(string text)
        {
            // Only the first word is taken as the extension name and the rest as the path, so
            // named parts such as Path= or Mode= end up inside the path text, and StaticResource
            // or any other extension throws; Silverlight parses named properties and supports
            // StaticResource.
            var parts = text.Trim().TrimStart('{').TrimEnd('}').Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var path = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            if (parts[0] == "TemplateBinding") return new Binding(path) { FromTemplatedParent = true };
            if (parts[0] == "Binding") return new Binding(path);
            throw new InvalidOperationException("Unsupported markup extension " + text + ".");
        }

        /// <summary>The attribute strings' conversions.</summary>
        internal static object ConvertText(string text, Type type)
        {
            var culture = CultureInfo.InvariantCulture;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(double)) return double.Parse(text, culture);
            if (type == typeof(int)) return int.Parse(text, culture);
            if (type == typeof(Brush)) return new SolidColorBrush(Colors.Parse(text));
            if (type == typeof(Thickness))
            {
                var n = text.Split(',').Select(t => double.Parse(t, culture)).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            // GridLength takes only "Auto" and "*" here; pixel values such as "100" and weighted
            // stars such as "2*" throw, though Silverlight's XAML accepts both.
            if (type == typeof(GridLength) && text == "Auto") return GridLength.Auto;
            if (type == typeof(GridLength) && text == "*") return new GridLength(1, GridUnitType.Star);
            throw new InvalidOperationException("Cannot convert '" + text + "' to " + type.Name + ".");
        }
    }

    /// <summary>The default styles of each assembly's Themes/generic.xaml, read once.</summary>
    internal static class Themes
    {
        private static readonly Dictionary<Assembly, ResourceDictionary> Dictionaries = new Dictionary<Assembly, ResourceDictionary>();

        internal static Style DefaultStyle(Type key)
        {
            ResourceDictionary dictionary;
            if (!Dictionaries.TryGetValue(key.Assembly, out dictionary))
            {
                var root = XamlParser.ReadResource(key.Assembly, "Themes/generic.xaml");
                dictionary = root != null ? (ResourceDictionary)XamlParser.Load(root, key.Assembly, null) : new ResourceDictionary();
                Dictionaries[key.Assembly] = dictionary;
            }
            object style;
            return dictionary.TryGetValue(key, out style) ? style as Style : null;
        }
    }
}

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        public static object Load(string xaml)
        {
            return XamlParser.Load(XDocument.Parse(xaml).Root, Assembly.GetCallingAssembly(), null);
        }
    }
}
