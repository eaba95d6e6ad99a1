// Stand-in of the Silverlight runtime: Application.LoadComponent reads a page's embedded .xaml the way the plug-in
// did: creates the elements, sets x:Name and plain attributes, wires event attributes to the page's methods and
// registers the names, so that FindName finds them.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace Silverlight
{
    /// <summary>
    /// Builds a page's element tree from the embedded .xaml resource named by a
    /// "/Assembly;component/path" URI. Load finds and parses the resource, then Fill applies the
    /// root's attributes and children to the component itself. Create makes each nested element
    /// through ResolveType and recurses into Fill, while AddContent, SetAttached and Convert place
    /// the values. Errors raised by this loader are InvalidOperationException, whereas Silverlight
    /// reports XAML failures as XamlParseException.
    /// </summary>
    internal static class XamlLoader
    {
        const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Load(object component, Uri resourceLocator)
        {
            // "/Assembly;component/path/Page.xaml"
            string uri = resourceLocator.OriginalString.TrimStart('/');
            int split = uri.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            string assemblyName = uri.Substring(0, split);
            string path = uri.Substring(split + ";component/".Length);
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
                ?? Assembly.Load(assemblyName);
            string resource = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n.Replace('\\', '/').Equals(path, StringComparison.OrdinalIgnoreCase));
            if (resource == null) throw new InvalidOperationException("no embedded " + path + " in " + assemblyName);
            XDocument doc;
            using (System.IO.Stream s = assembly.GetManifestResourceStream(resource)) doc = XDocument.Load(s);
            Fill(component, doc.Root, component, component as FrameworkElement, assembly);
        }

        static void Fill(object target, XElement element, object component, FrameworkElement scope, Assembly assembly)
        {
            Type type = target.GetType();
            foreach (XAttribute a in element.Attributes())
            {
                if (a.IsNamespaceDeclaration) continue;
                string name = a.Name.LocalName;
                if (a.Name.Namespace == XamlNamespace || (a.Name.Namespace == XNamespace.None && name == "Name"))
                {
                    if (name != "Name") continue;
                    FrameworkElement f = target as FrameworkElement;
                    if (f != null) f.Name = a.Value;
                    if (scope != null) scope.RegisterName(a.Value, target);
                    continue;
                }
                if (name.Contains('.'))
                {
                    SetAttached(target, element, name, a.Value, assembly);
                    continue;
                }
                EventInfo ev = type.GetEvent(name);
                if (ev != null)
                {
                    MethodInfo handler = component.GetType().GetMethods(Members | BindingFlags.Static).First(m => m.Name == a.Value && m.GetParameters().Length == 2);
                    ev.AddEventHandler(target, handler.IsStatic ? Delegate.CreateDelegate(ev.EventHandlerType, handler)
                        : Delegate.CreateDelegate(ev.EventHandlerType, component, handler));
                    continue;
                }
                PropertyInfo p = type.GetProperty(name, Members);
                if (p == null) throw new InvalidOperationException("XAML: " + type.Name + " has no member " + name);
                p.SetValue(target, Convert(a.Value, p.PropertyType));
            }

            foreach (XNode node in element.Nodes())
            {
                XText text = node as XText;
                if (text != null)
                {
                    if (text.Value.Trim().Length > 0) AddContent(target, text.Value.Trim());
                    continue;
                }
                XElement child = node as XElement;
                if (child == null) continue;
                string local = child.Name.LocalName;
                if (local.Contains('.'))
                {
                    // property element: <Grid.RowDefinitions>, <UserControl.Resources>, ...
                    PropertyInfo p = type.GetProperty(local.Substring(local.IndexOf('.') + 1), Members);
                    if (p == null) throw new InvalidOperationException("XAML: " + type.Name + " has no member " + local);
                    object value = p.GetValue(target);
                    foreach (XElement item in child.Elements())
                    {
                        object created = Create(item, component, scope, assembly);
                        IDictionary dictionary = value as IDictionary;
                        IList list = value as IList;
                        if (dictionary != null) dictionary[(string)item.Attribute(XName.Get("Key", XamlNamespace)) ?? item.Name.LocalName] = created;
                        else if (list != null) list.Add(created);
                        else p.SetValue(target, created);
                    }
                    continue;
                }
                AddContent(target, Create(child, component, scope, assembly));
            }
        }

        static object Create(XElement element, object component, FrameworkElement scope, Assembly assembly)
        {
            object created = Activator.CreateInstance(ResolveType(element.Name, assembly));
            Fill(created, element, component, scope, assembly);
            return created;
        }

        static void AddContent(object target, object content)
        {
            ContentPropertyAttribute cp = (ContentPropertyAttribute)Attribute.GetCustomAttribute(target.GetType(), typeof(ContentPropertyAttribute))
                ?? new ContentPropertyAttribute("Content");
            PropertyInfo p = target.GetType().GetProperty(cp.Name, Members);
            if (p == null) throw new InvalidOperationException("XAML: " + target.GetType().Name + " holds no content");
            IList list = p.GetValue(target) as IList;
            if (list != null && !p.CanWrite) list.Add(content);
            else p.SetValue(target, content);
        }

        static void SetAttached(object target, XElement element, string name, string value, Assembly assembly)
        {
            string owner = name.Substring(0, name.IndexOf('.'));
            string property = name.Substring(owner.Length + 1);
            Type ownerType = ResolveType(XName.Get(owner, element.Name.NamespaceName), assembly);
            FieldInfo field = ownerType.GetField(property + "Property", BindingFlags.Public | BindingFlags.Static);
            if (field == null) throw new InvalidOperationException("XAML: no attached property " + name);
            DependencyProperty dp = (DependencyProperty)field.GetValue(null);
            ((DependencyObject)target).SetValue(dp, Convert(value, dp.PropertyType));
        }

        static Type ResolveType(XName name, Assembly assembly)
        {
            string ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:"))
            {
                string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
                Assembly a = assembly;
                if (parts.Length > 1 && parts[1].StartsWith("assembly=")) a = Assembly.Load(parts[1].Substring("assembly=".Length));
                return a.GetType(parts[0] + "." + name.LocalName, true);
            }
            Type t = typeof(UIElement).Assembly.GetTypes().FirstOrDefault(x => x.IsPublic && x.Name == name.LocalName
                && x.Namespace != null && x.Namespace.StartsWith("System.Windows"));
            if (t == null) throw new InvalidOperationException("XAML: unknown element " + name.LocalName);
            return t;
        }

        internal static object Convert(string text, Type type)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) type = underlying;
            // Attribute text is taken literally in this stub, so a braced value such as a Binding
            // or StaticResource reaches a string or object property unchanged, while Silverlight
            // reads such values as markup extensions.
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(double)) return text == "Auto" ? double.NaN : double.Parse(text, inv);
            if (type.IsPrimitive) return System.Convert.ChangeType(text, type, inv);
            if (type == typeof(Color)) return Colors.Parse(text);
            if (typeof(Brush).IsAssignableFrom(type)) return new SolidColorBrush(Colors.Parse(text));
            if (type == typeof(Cursor)) return typeof(Cursors).GetField(text).GetValue(null);
            if (type == typeof(ImageSource)) return new System.Windows.Media.Imaging.BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            double[] n = text == "Auto" || text.EndsWith("*") ? null
                : text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, inv)).ToArray();
            if (type == typeof(GridLength))
            {
                if (text == "Auto") return GridLength.Auto;
                if (text.EndsWith("*")) return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), inv), GridUnitType.Star);
                return new GridLength(n[0]);
            }
            if (type == typeof(Thickness))
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            // Only the first number is read, so every corner gets the same radius; Silverlight
            // also accepts four values, one per corner.
            if (type == typeof(CornerRadius)) return new CornerRadius(n[0]);
            if (type == typeof(Point)) return new Point(n[0], n[1]);
            throw new InvalidOperationException("XAML: can't read \"" + text + "\" as " + type.Name);
        }
    }
}
