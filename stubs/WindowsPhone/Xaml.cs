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

        internal static XElement Read(Uri uri)
        {
            using var stream = Application.Open(uri);
            return stream == null ? null : XDocument.Load(stream).Root;
        }

        // A type by its full name, in any loaded assembly.
        internal static Type Find(string fullName) => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);

        internal static void Load(object component, XElement root)
        {
            var names = new Dictionary<string, object>();
            Fill(component, root, component, names);
            if (component is FrameworkElement element)
                element.Names = names;
        }

        // The default namespace is the stand-in's, a clr-namespace: its namespace in any loaded assembly.
        static Type TypeOf(XName name) => (name.NamespaceName.StartsWith("clr-namespace:")
            ? Find(name.NamespaceName.Substring(14).Split(';')[0] + "." + name.LocalName)
            : typeof(Xaml).Assembly.GetExportedTypes().FirstOrDefault(t => t.Name == name.LocalName)) ?? throw new XmlException("unknown element " + name);

        static void Fill(object o, XElement xml, object root, Dictionary<string, object> names)
        {
            foreach (var a in xml.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name != X + "Class" && a.Name != X + "Key"))
            {
                var name = a.Name.LocalName.Split('.');
                if (a.Name == X + "Name")
                {
                    names[a.Value] = o;
                    if (o is FrameworkElement element)
                        element.Name = a.Value;
                }
                else if (name.Length == 2)
                {
                    var set = TypeOf(xml.GetDefaultNamespace() + name[0]).GetMethod("Set" + name[1]) ?? throw new XmlException("unknown attribute " + a.Name);
                    set.Invoke(null, new[] { o, Convert(a.Value, set.GetParameters()[1].ParameterType) });
                }
                else if (o.GetType().GetEvent(a.Name.LocalName) is EventInfo e)
                    e.AddEventHandler(o, root.GetType().GetMethod(a.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).CreateDelegate(e.EventHandlerType, root));
                else
                {
                    var p = o.GetType().GetProperty(a.Name.LocalName) ?? throw new XmlException("unknown attribute " + a.Name);
                    p.SetValue(o, Convert(a.Value, p.PropertyType));
                }
            }
            if (o is Storyboard storyboard)
                storyboard.Scope = (FrameworkElement)root;
            foreach (var child in xml.Elements())
            {
                // Type.Prop property elements, else the content: Children, KeyFrames or Content.
                var dot = child.Name.LocalName.Split('.');
                // Content goes to the first of Children, KeyFrames and Content that the type has,
                // not to the content property each phone type declares.
                var p = (dot.Length == 2 ? new[] { dot[1] } : new[] { "Children", "KeyFrames", "Content" }).Select(o.GetType().GetProperty).FirstOrDefault(p => p != null)
                    ?? throw new XmlException("unknown element " + child.Name);
                foreach (var item in dot.Length == 2 ? child.Elements() : new[] { child })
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

        /// <summary>
        /// Only strings, enums, TimeSpans, image paths and IConvertible types are read; markup
        /// extensions such as {Binding} stay plain text, and values the phone reads with type
        /// converters, such as brushes, are not read.
        /// </summary>
        static object Convert(string s, Type type) =>
            type == typeof(string) || type == typeof(object) ? s
            : type.IsEnum ? Enum.Parse(type, s)
            : type == typeof(TimeSpan) ? TimeSpan.Parse(s, CultureInfo.InvariantCulture)
            : type == typeof(ImageSource) ? new BitmapImage(new Uri(s, UriKind.Relative))
            : System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
    }
}
