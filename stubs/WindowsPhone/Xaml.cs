// Stand-in for the phone's XAML parser: fills a component from the .xaml embedded in its assembly.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] Namespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Media", "System.Windows.Media.Animation", "Microsoft.Phone.Controls", "Microsoft.Phone.Shell" };
        static readonly string[] ContentProperties = { "Children", "KeyFrames", "Content" };

        internal static XElement Read(Uri uri)
        {
            using (var stream = Application.Open(uri))
                return stream == null ? null : XDocument.Load(stream).Root;
        }

        // A type by its full name, in any loaded assembly.
        internal static Type Find(string fullName) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);

        internal static void Load(object component, XElement root)
        {
            var names = new Dictionary<string, object>();
            Fill(component, root, component, names);
            if (component is FrameworkElement element)
                element.Names = names;
        }

        static Type TypeOf(XName name)
        {
            var clr = name.NamespaceName.StartsWith("clr-namespace:") ? name.NamespaceName.Substring(14).Split(';')[0] + "." + name.LocalName : null;
            return (clr != null ? Find(clr) : Namespaces.Select(n => typeof(Xaml).Assembly.GetType(n + "." + name.LocalName)).FirstOrDefault(t => t != null))
                ?? throw new XmlException("unknown element " + name);
        }

        static void Fill(object o, XElement xml, object root, Dictionary<string, object> names)
        {
            foreach (var a in xml.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name != X + "Class" && a.Name != X + "Key"))
            {
                var name = a.Name.LocalName;
                if (a.Name == X + "Name")
                {
                    names[a.Value] = o;
                    if (o is FrameworkElement element)
                        element.Name = a.Value;
                }
                else if (name.Contains('.'))
                {
                    var owner = name.Split('.');
                    var set = TypeOf(xml.GetDefaultNamespace() + owner[0]).GetMethod("Set" + owner[1]) ?? throw new XmlException("unknown attribute " + name);
                    set.Invoke(null, new[] { o, Convert(a.Value, set.GetParameters()[1].ParameterType) });
                }
                else if (o.GetType().GetEvent(name) is EventInfo e)
                {
                    var handler = root.GetType().GetMethod(a.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? throw new XmlException("no handler " + a.Value);
                    e.AddEventHandler(o, handler.CreateDelegate(e.EventHandlerType, root));
                }
                else
                {
                    var p = o.GetType().GetProperty(name) ?? throw new XmlException("unknown attribute " + name);
                    p.SetValue(o, Convert(a.Value, p.PropertyType));
                }
            }
            if (o is Storyboard storyboard)
                storyboard.Scope = (FrameworkElement)root;
            foreach (var child in xml.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                var p = dot > 0 ? o.GetType().GetProperty(child.Name.LocalName.Substring(dot + 1)) : ContentProperties.Select(o.GetType().GetProperty).FirstOrDefault(c => c != null);
                if (p == null)
                    throw new XmlException("unknown element " + child.Name);
                foreach (var item in dot > 0 ? child.Elements() : new[] { child })
                {
                    var value = Activator.CreateInstance(TypeOf(item.Name));
                    Fill(value, item, root, names);
                    if (p.GetValue(o) is IDictionary dictionary)
                        dictionary.Add((string)item.Attribute(X + "Key") ?? (string)item.Attribute(X + "Name"), value);
                    else if (p.GetValue(o) is IList list)
                        list.Add(value);
                    else
                        p.SetValue(o, value);
                }
            }
        }

        static object Convert(string s, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
                return s;
            if (type.IsEnum)
                return Enum.Parse(type, s);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            if (type == typeof(ImageSource))
                return new BitmapImage(new Uri(s, UriKind.Relative));
            return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
        }
    }
}
