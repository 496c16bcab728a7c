// Stand-in for the Silverlight XAML parser (run time): builds the element tree from the markup that is
// embedded in the app's assembly, sets the properties that the stand-in types have (strings, bools,
// numbers, enums, colours, theme {StaticResource}, item template {Binding}), ignores the rest (layout,
// styles, attached properties), and wires event attributes to the page's handler methods.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace PhoneStandIn
{
    internal static class XamlLoader
    {
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes", "System.Windows.Media", "System.Windows"
        };

        /// <summary>The markup that a page or component uri names, from the app's assembly.</summary>
        internal static XElement Read(Uri uri, Assembly assembly)
        {
            string path = uri.OriginalString.Split('?')[0];
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            path = component >= 0 ? path.Substring(component + ";component/".Length) : path.TrimStart('/');
            Stream stream = assembly.GetManifestResourceStream(path);
            if (stream == null) throw new InvalidOperationException("No XAML resource at " + uri.OriginalString);
            using (stream) return XDocument.Load(stream).Root;
        }

        internal static object CreatePage(Uri uri, Assembly assembly)
        {
            string className = (string)Read(uri, assembly).Attribute(X + "Class");
            try
            {
                return Activator.CreateInstance(assembly.GetType(className, true));
            }
            catch (TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        internal static void Load(object component, Uri uri)
        {
            Apply(component, Read(uri, component.GetType().Assembly), component, null);
        }

        /// <summary>Builds one element; in an item template, dataContext is the item its bindings read.</summary>
        internal static object Build(XElement element, object owner, object dataContext)
        {
            object built = Activator.CreateInstance(ResolveType(element.Name, owner));
            if (dataContext != null && built is FrameworkElement) ((FrameworkElement)built).DataContext = dataContext;
            Apply(built, element, owner, dataContext);
            return built;
        }

        private static Type ResolveType(XName name, object owner)
        {
            string[] namespaces = PresentationNamespaces;
            string ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                namespaces = new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] };
            }
            foreach (string candidate in namespaces)
            {
                Type type = typeof(Application).Assembly.GetType(candidate + "." + name.LocalName) ?? owner.GetType().Assembly.GetType(candidate + "." + name.LocalName);
                if (type != null) return type;
            }
            throw new InvalidOperationException("Unknown XAML element " + name);
        }

        private static void Apply(object target, XElement element, object owner, object dataContext)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration) continue;
                string name = attribute.Name.LocalName;
                if (attribute.Name == X + "Name" || (attribute.Name.Namespace == XNamespace.None && name == "Name"))
                {
                    if (target is FrameworkElement) ((FrameworkElement)target).Name = attribute.Value;
                    if (owner is FrameworkElement && dataContext == null) ((FrameworkElement)owner).Names[attribute.Value] = target;
                    continue;
                }
                if (attribute.Name.Namespace != XNamespace.None || name.Contains(".")) continue;
                EventInfo evt = type.GetEvent(name);
                if (evt != null)
                {
                    MethodInfo handler = owner.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, owner, handler));
                    continue;
                }
                PropertyInfo property = type.GetProperty(name);
                if (property == null || !property.CanWrite) continue;
                object value = Value(attribute.Value, property.PropertyType, dataContext);
                if (value != null) property.SetValue(target, value);
            }

            foreach (XElement child in element.Elements())
            {
                string local = child.Name.LocalName;
                if (local.Contains("."))
                {
                    PropertyInfo property = type.GetProperty(local.Substring(local.IndexOf('.') + 1));
                    if (property == null) continue;
                    if (property.PropertyType == typeof(DataTemplate))
                    {
                        property.SetValue(target, new DataTemplate { Markup = child.Elements().First(), Owner = owner });
                    }
                    else if (typeof(IList).IsAssignableFrom(property.PropertyType))
                    {
                        IList list = (IList)property.GetValue(target);
                        foreach (XElement item in child.Elements()) list.Add(Build(item, owner, dataContext));
                    }
                    else
                    {
                        property.SetValue(target, Build(child.Elements().First(), owner, dataContext));
                    }
                    continue;
                }
                object built = Build(child, owner, dataContext);
                if (built is FrameworkElement && target is FrameworkElement) ((FrameworkElement)built).Parent = (FrameworkElement)target;
                if (target is Panel) ((Panel)target).Children.Add((UIElement)built);
                else if (target is ItemsControl) ((ItemsControl)target).Items.Add(built);
                else if (target is ContentControl) ((ContentControl)target).Content = built;
                else if (target is UserControl) ((UserControl)target).Content = (UIElement)built;
                else if (target is Microsoft.Phone.Shell.ApplicationBar) ((Microsoft.Phone.Shell.ApplicationBar)target).Buttons.Add(built);
            }
        }

        /// <summary>An attribute's value as the property's type; null when there is nothing to set.</summary>
        private static object Value(string text, Type type, object dataContext)
        {
            object value = text;
            if (text.StartsWith("{StaticResource ", StringComparison.Ordinal))
            {
                // Only the application's resources are searched here; Silverlight looks a
                // StaticResource up through the resources of the element and its ancestors first,
                // then the application's.
                value = Application.Current.Resources[text.Substring(16).TrimEnd('}').Trim()];
            }
            else if (text.StartsWith("{Binding", StringComparison.Ordinal))
            {
                // Outside an item template a {Binding} sets nothing here, and inside one it is
                // read once when the element is built; a Silverlight binding reads the element's
                // DataContext whenever it is set and follows change notifications.
                if (dataContext == null) return null;
                value = Evaluate(dataContext, text.Substring(8).TrimEnd('}').Trim());
            }
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (!(value is string)) return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
            Type plain = Nullable.GetUnderlyingType(type) ?? type;
            if (plain.IsEnum) return Enum.Parse(plain, text);
            if (plain == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (plain == typeof(Brush)) return new SolidColorBrush(ParseColor(text));
            if (plain == typeof(Color)) return ParseColor(text);
            if (plain == typeof(object)) return text;
            return Convert.ChangeType(text, plain, CultureInfo.InvariantCulture);
        }

        internal static Color ParseColor(string text)
        {
            // Only #RRGGBB and #AARRGGBB text parses in this stub; the Silverlight parser also
            // takes colour names such as Red.
            uint argb = uint.Parse(text.TrimStart('#'), NumberStyles.HexNumber);
            if (text.Length == 7) argb |= 0xFF000000;
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        /// <summary>A binding path such as "Name" or "SegmentFill[0]" read from the item.</summary>
        private static object Evaluate(object source, string path)
        {
            foreach (string part in path.Split('.'))
            {
                if (source == null) return null;
                string name = part;
                int bracket = part.IndexOf('[');
                if (bracket >= 0) name = part.Substring(0, bracket);
                // A path that names a property the item lacks throws here, while a Silverlight
                // binding with such a path leaves the target unset and throws nothing.
                source = source.GetType().GetProperty(name).GetValue(source);
                if (bracket >= 0 && source != null)
                {
                    int index = int.Parse(part.Substring(bracket + 1).TrimEnd(']'), CultureInfo.InvariantCulture);
                    source = ((IList)source)[index];
                }
            }
            return source;
        }
    }
}
