// Stand-in for the phone itself (Microsoft.Devices): it launches the app, runs its frames and takes taps, buttons and sensor readings.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Devices
{
    public static class Phone
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static ConcurrentQueue<Action> Queue = new ConcurrentQueue<Action>();
        internal static List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        internal static List<Storyboard> Storyboards = new List<Storyboard>();
        internal static List<Accelerometer> Accelerometers = new List<Accelerometer>();
        internal static EventHandler Rendering;
        internal static EventHandler<TouchFrameEventArgs> FrameReported;
        internal static PhoneApplicationFrame Frame;
        internal static TimeSpan Now => clock.Elapsed;

        // Where the phone says what it does (a vibration).
        public static TextWriter Out = Console.Out;
        public static bool Running { get; private set; }

        // A fresh phone: the app's Application subclass, Launching, then the manifest's first page.
        public static void Launch(Assembly app)
        {
            Queue = new ConcurrentQueue<Action>();
            Timers = new List<DispatcherTimer>();
            Storyboards = new List<Storyboard>();
            Accelerometers = new List<Accelerometer>();
            Rendering = null;
            FrameReported = null;
            Frame = null;
            IsolatedStorageSettings.Current = null;
            Running = true;
            Run(() =>
            {
                Activator.CreateInstance(app.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
                PhoneApplicationService.Current.OnLaunching();
                using (var manifest = app.GetManifestResourceStream("Properties/WMAppManifest.xml"))
                {
                    var task = XDocument.Load(manifest).Descendants().First(e => e.Name.LocalName == "DefaultTask");
                    Frame.Navigate(new Uri("/" + (string)task.Attribute("NavigationPage"), UriKind.Relative));
                }
            });
        }

        public static void Tap(double x, double y) => Run(() =>
        {
            var point = new Point(x, y);
            FrameReported?.Invoke(null, new TouchFrameEventArgs(point));
            (Frame.Content as UIElement)?.OnMouseLeftButtonDown(new MouseButtonEventArgs(point));
        });

        // Presses the button on the page whose content or x:Name is text; false when there is none.
        public static bool Press(string text)
        {
            var button = Elements((UIElement)Frame.Content).OfType<Button>().FirstOrDefault(b => text.Equals(b.Content) || text == b.Name);
            if (button != null)
                Run(button.OnClick);
            return button != null;
        }

        // Readings come off the UI thread, as the sensor's do.
        public static void Accel(double x, double y, double z) => Run(() => Task.Run(() =>
        {
            foreach (var accelerometer in Accelerometers.ToArray())
                accelerometer.OnReadingChanged(new AccelerometerReadingEventArgs(x, y, z));
        }).GetAwaiter().GetResult());

        // The hardware Back key: the page before, or on the first page the app closes.
        public static void Back() => Run(() =>
        {
            if (!Frame.GoBack())
                Close();
        });

        public static void Close()
        {
            Run(PhoneApplicationService.Current.OnClosing);
            Running = false;
        }

        // Lets the time pass, about 60 frames a second.
        public static void Wait(double seconds)
        {
            var end = Now + TimeSpan.FromSeconds(seconds);
            while (Running && Now < end)
            {
                Run(RunFrame);
                Thread.Sleep(16);
            }
        }

        // The page's class, its texts, its buttons and each visible image with its place.
        public static string Screen()
        {
            var screen = new StringWriter();
            screen.WriteLine("page " + Frame.Content.GetType().Name);
            foreach (var element in Elements((UIElement)Frame.Content))
            {
                if (element is TextBlock text)
                    screen.WriteLine("text " + text.Text);
                else if (element is Button button)
                    screen.WriteLine("button " + button.Content);
                else if (element is Image image && image.Source is BitmapImage bitmap)
                {
                    var p = image.Position();
                    screen.WriteLine(string.Format(CultureInfo.InvariantCulture, "image {0} {1:0.#} {2:0.#}", bitmap.UriSource, p.X, p.Y));
                }
            }
            return screen.ToString();
        }

        static IEnumerable<UIElement> Elements(UIElement element) =>
            element.Visibility != Visibility.Visible ? Enumerable.Empty<UIElement>() : new[] { element }.Concat(element.VisualChildren().SelectMany(Elements));

        // One frame: the queued actions, the due timers, the running storyboards, then Rendering.
        static void RunFrame()
        {
            for (var n = Queue.Count; n > 0 && Queue.TryDequeue(out var action); n--)
                action();
            foreach (var timer in Timers.ToArray())
                if (Timers.Contains(timer) && Now >= timer.Due)
                {
                    timer.Due = Now + timer.Interval;
                    timer.OnTick();
                }
            foreach (var storyboard in Storyboards.ToArray())
                if (Storyboards.Contains(storyboard))
                    storyboard.Step();
            Rendering?.Invoke(null, EventArgs.Empty);
        }

        // An exception out of the app goes to UnhandledException; unhandled, it ends the app.
        static void Run(Action action)
        {
            if (!Running)
                throw new InvalidOperationException("the app is not running");
            try
            {
                action();
            }
            catch (Exception ex)
            {
                var e = new ApplicationUnhandledExceptionEventArgs(ex is TargetInvocationException t ? t.InnerException : ex);
                Application.Current?.OnUnhandledException(e);
                if (e.Handled)
                    return;
                Running = false;
                throw;
            }
        }
    }

    public sealed class VibrateController
    {
        public static VibrateController Default { get; } = new VibrateController();
        public void Start(TimeSpan duration) => Phone.Out.WriteLine("vibrate " + duration.TotalMilliseconds + " ms");
    }
}

namespace Microsoft.Devices.Sensors
{
    public class AccelerometerReadingEventArgs : EventArgs
    {
        internal AccelerometerReadingEventArgs(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public sealed class Accelerometer
    {
        public TimeSpan TimeBetweenUpdates { get; set; }
        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;
        public void Start() => Phone.Accelerometers.Add(this);
        internal void OnReadingChanged(AccelerometerReadingEventArgs e) => ReadingChanged?.Invoke(this, e);
    }
}

namespace System.IO.IsolatedStorage
{
    // The app's settings, kept in .NET's isolated storage on each change, read again at the next launch.
    public sealed class IsolatedStorageSettings
    {
        const string File = "ApplicationSettings";
        internal static IsolatedStorageSettings Current;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (Current != null)
                    return Current;
                Current = new IsolatedStorageSettings();
                using (var store = IsolatedStorageFile.GetUserStoreForAssembly())
                    if (store.FileExists(File))
                        using (var reader = new StreamReader(store.OpenFile(File, FileMode.Open)))
                            for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                            {
                                var cells = line.Split('\t');
                                Current.values[cells[0]] = Convert.ChangeType(cells[2], Type.GetType(cells[1]), CultureInfo.InvariantCulture);
                            }
                return Current;
            }
        }

        public bool Contains(string key) => values.ContainsKey(key);

        public object this[string key]
        {
            get => values[key];
            set
            {
                values[key] = value;
                Save();
            }
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
            Save();
        }

        void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForAssembly())
            using (var writer = new StreamWriter(store.CreateFile(File)))
                foreach (var pair in values)
                    writer.WriteLine(pair.Key + "\t" + pair.Value.GetType().FullName + "\t" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
        }
    }
}
