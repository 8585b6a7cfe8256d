// Stand-in for the Windows Phone platform: the XAML reader behind Application.LoadComponent.
// Attributes become properties, event handlers (the component's methods by name) or attached
// values such as Grid.Row; {markup extensions} and names that the platform has no member for
// are skipped. x:Name goes into the component's name scope, where FindName looks.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives",
            "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Animation"
        };

        public static void Load(object component, XElement root)
        {
            if (component is FrameworkElement element)
                element.NameScope = new Dictionary<string, object>();
            Fill(component, root, component);
        }

        // The platform's type for a tag, or null when it has none.
        static Type Resolve(XNamespace xmlns, string name)
        {
            string ns = xmlns.NamespaceName;
            // Types come only from this assembly, and a clr-namespace keeps just the part before
            // its first semicolon, so any assembly= part is ignored; the platform's reader loads
            // the named assembly.
            var candidates = ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] } : PresentationNamespaces;
            return candidates.Select(c => typeof(XamlLoader).Assembly.GetType(c + "." + name)).FirstOrDefault(t => t != null);
        }

        static object Create(XElement element, object component)
        {
            var type = Resolve(element.Name.Namespace, element.Name.LocalName)
                ?? throw new InvalidOperationException("Unknown XAML element " + element.Name);
            var created = Activator.CreateInstance(type);
            Fill(created, element, component);
            return created;
        }

        static void Fill(object target, XElement element, object component)
        {
            var type = target.GetType();
            foreach (var attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName, value = attribute.Value;
                int dot = name.IndexOf('.');
                if (attribute.IsNamespaceDeclaration || value.StartsWith("{"))
                    continue;
                if (attribute.Name.Namespace == X)
                {
                    if (name == "Name")
                    {
                        (component as FrameworkElement)?.NameScope.Add(value, target);
                        type.GetProperty("Name")?.SetValue(target, value);
                    }
                }
                else if (dot > 0)
                {
                    var field = Resolve(attribute.Name.Namespace, name.Substring(0, dot))?.GetField(name.Substring(dot + 1) + "Property");
                    if (field?.GetValue(null) is DependencyProperty property)
                        ((DependencyObject)target).SetValue(property, Convert(value, property.PropertyType));
                }
                else if (type.GetEvent(name) is EventInfo e)
                {
                    var handler = component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, component, handler));
                }
                else if (type.GetProperty(name) is PropertyInfo property && property.CanWrite)
                    property.SetValue(target, Convert(value, property.PropertyType));
            }
            foreach (var child in element.Elements())
            {
                string name = child.Name.LocalName;
                int dot = name.IndexOf('.');
                // A property element such as Grid.RowDefinitions adds its children to the object
                // that the property already holds, and is dropped when that is null; the
                // platform's reader assigns non-collection content to the property instead.
                if (dot < 0)
                    Add(target, Create(child, component), child);
                else if (type.GetProperty(name.Substring(dot + 1))?.GetValue(target) is object holder)
                    foreach (var item in child.Elements())
                        Add(holder, Create(item, component), item);
            }
        }

        static void Add(object parent, object child, XElement element)
        {
            switch (parent)
            {
                case Panel panel: panel.Children.Add((UIElement)child); break;
                case Border border: border.Child = (UIElement)child; break;
                case UserControl control: control.Content = (UIElement)child; break;
                case ContentControl control: control.Content = child; break;
                case IDictionary resources: resources.Add((string)element.Attribute(X + "Name") ?? (string)element.Attribute(X + "Key"), child); break;
                case IList list: list.Add(child); break;
            }
        }

        static object Convert(string value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return Enum.Parse(type, value);
            // Only a TimeSpan string is read for a Duration here; the platform also accepts
            // Automatic and Forever.
            if (type == typeof(Duration))
                return new Duration(TimeSpan.Parse(value, CultureInfo.InvariantCulture));
            if (type == typeof(Thickness))
            {
                var v = value.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return v.Length == 1 ? new Thickness(v[0]) : new Thickness(v[0], v[1], v[2], v[3]);
            }
            return System.Convert.ChangeType(value, type == typeof(object) ? typeof(string) : type, CultureInfo.InvariantCulture);
        }
    }
}
