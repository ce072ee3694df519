// Stand-in for the phone's System.Windows core: elements, the application and its values, without a renderer or layout.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Rect
    {
        readonly Point from, to;
        public Rect(double x, double y, double width, double height) { from = new Point(x, y); to = new Point(x + width, y + height); }
        public bool Contains(Point point) => point.X >= from.X && point.X <= to.X && point.Y >= from.Y && point.Y <= to.Y;
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher => Dispatcher.Main;
    }

    public class UIElement : DependencyObject
    {
        internal UIElement Parent;
        internal double Left, Top;
        public Visibility Visibility { get; set; }
        public Transform RenderTransform { get; set; }
        public event MouseButtonEventHandler MouseLeftButtonDown;
        protected internal virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) => MouseLeftButtonDown?.Invoke(this, e);
        internal virtual IEnumerable<UIElement> VisualChildren() => new UIElement[0];

        // Page coordinates: Canvas.Left/Top plus TranslateTransforms, up the tree.
        internal Point Position()
        {
            // No layout: margins, alignment, panels other than Canvas and transforms other than
            // TranslateTransform add nothing here, unlike on the phone.
            var p = Parent?.Position() ?? new Point();
            var t = RenderTransform as TranslateTransform;
            return new Point(p.X + Left + (t?.X ?? 0), p.Y + Top + (t?.Y ?? 0));
        }

        internal Point FromPage(Point p)
        {
            var origin = Position();
            return new Point(p.X - origin.X, p.Y - origin.Y);
        }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> Names = new Dictionary<string, object>();
        public string Name { get; set; }
        public Dictionary<object, object> Resources { get; } = new Dictionary<object, object>();
        public event RoutedEventHandler Loaded;
        /// <summary>
        /// Only the root of a loaded xaml gets the names, so FindName on an inner element returns
        /// null, where the phone searches the whole namescope.
        /// </summary>
        public object FindName(string name) => Names.GetValueOrDefault(name);
        internal void OnLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        internal ApplicationUnhandledExceptionEventArgs(Exception e) { ExceptionObject = e; }
        public Exception ExceptionObject { get; }
        public bool Handled { get; set; }
    }

    public sealed class Settings { public bool EnableFrameRateCounter { get; set; } }

    public sealed class SilverlightHost { public Settings Settings { get; } = new Settings(); }

    public class Application
    {
        public Application() { Current = this; }
        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        /// <summary>
        /// Nothing in this list is started, while the phone starts each application service placed
        /// in it.
        /// </summary>
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        internal void OnUnhandledException(ApplicationUnhandledExceptionEventArgs e) => UnhandledException?.Invoke(this, e);
        public static void LoadComponent(object component, Uri resourceLocator) => Xaml.Load(component, Xaml.Read(resourceLocator) ?? throw new IOException("no " + resourceLocator));

        // "/Assembly;component/path", or "/path" in the app's assembly; null when there is no such resource.
        internal static Stream Open(Uri uri)
        {
            var s = uri.OriginalString.TrimStart('/');
            var i = s.IndexOf(";component/", StringComparison.Ordinal);
            return (i < 0 ? Current.GetType().Assembly : Assembly.Load(s.Substring(0, i))).GetManifestResourceStream(s.Substring(i < 0 ? 0 : i + 11));
        }
    }
}
