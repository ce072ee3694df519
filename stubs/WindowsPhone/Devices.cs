// Stand-in for the phone itself (Microsoft.Devices): it launches the app, runs its frames, takes taps, buttons and sensor readings, and keeps the app's settings.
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
        internal static ConcurrentQueue<Action> Queue;
        internal static List<DispatcherTimer> Timers;
        internal static List<Storyboard> Storyboards;
        internal static List<Accelerometer> Accelerometers;
        internal static EventHandler Rendering;
        internal static EventHandler<TouchFrameEventArgs> FrameReported;
        internal static PhoneApplicationFrame Frame;
        internal static TimeSpan Now => clock.Elapsed;
        public static TextWriter Out = Console.Out;
        public static bool Running { get; private set; }

        // A fresh phone: the app's Application subclass, Launching, then the manifest's first page.
        public static void Launch(Assembly app)
        {
            (Queue, Timers, Storyboards, Accelerometers) = (new(), new(), new(), new());
            (Rendering, FrameReported, Frame, IsolatedStorageSettings.Current, Running) = (null, null, null, null, true);
            Run(() =>
            {
                Activator.CreateInstance(app.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
                PhoneApplicationService.Current.OnLaunching();
                using var manifest = app.GetManifestResourceStream("Properties/WMAppManifest.xml");
                var task = XDocument.Load(manifest).Descendants().First(e => e.Name.LocalName == "DefaultTask");
                Frame.Navigate(new Uri("/" + task.Attribute("NavigationPage").Value, UriKind.Relative));
            });
        }

        /// <summary>
        /// The mouse event goes to the page alone, with no hit test for the element under the point
        /// and no bubbling, and a tap never clicks a Button; only Press does that.
        /// </summary>
        public static void Tap(double x, double y) => Run(() =>
        {
            var touch = new TouchFrameEventArgs(new Point(x, y));
            FrameReported?.Invoke(null, touch);
            if (!touch.Suspended)
                ((UIElement)Frame.Content).OnMouseLeftButtonDown(new MouseButtonEventArgs(new Point(x, y)));
        });

        // Presses the page's button whose content or x:Name is text; false when there is none.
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
                accelerometer.OnReadingChanged(new AccelerometerReadingEventArgs { X = x, Y = y, Z = z });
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

        // Lets the time pass, at about 60 frames a second.
        public static void Wait(double seconds)
        {
            for (var end = Now + TimeSpan.FromSeconds(seconds); Running && Now < end; Thread.Sleep(16))
                Run(RunFrame);
        }

        public static string Screen() => "page " + Frame.Content.GetType().Name + "\n" + string.Concat(Elements((UIElement)Frame.Content).Select(e => e switch
        {
            TextBlock t => "text " + t.Text + "\n",
            Button b => "button " + b.Content + "\n",
            Image { Source: BitmapImage b } i => string.Format(CultureInfo.InvariantCulture, "image {0} {1:0.#} {2:0.#}\n", b.UriSource, i.Position().X, i.Position().Y),
            _ => ""
        }));

        static IEnumerable<UIElement> Elements(UIElement e) =>
            e.Visibility == Visibility.Visible ? e.VisualChildren().SelectMany(Elements).Prepend(e) : Enumerable.Empty<UIElement>();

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
                var e = new ApplicationUnhandledExceptionEventArgs((ex as TargetInvocationException)?.InnerException ?? ex);
                Application.Current?.OnUnhandledException(e);
                Running = e.Handled;
                if (!e.Handled)
                    throw;
            }
        }
    }

    public sealed class VibrateController
    {
        public static VibrateController Default { get; } = new VibrateController();
        /// <summary>
        /// Writes a line to Phone.Out instead of vibrating.
        /// </summary>
        public void Start(TimeSpan duration) => Phone.Out.WriteLine("vibrate " + duration.TotalMilliseconds + " ms");
    }
}

namespace Microsoft.Devices.Sensors
{
    public class AccelerometerReadingEventArgs : EventArgs
    {
        public double X { get; internal set; }
        public double Y { get; internal set; }
        public double Z { get; internal set; }
    }

    public sealed class Accelerometer
    {
        /// <summary>
        /// Ignored: readings come only when Phone.Accel sends one, while the phone's sensor reports
        /// at this interval.
        /// </summary>
        public TimeSpan TimeBetweenUpdates { get; set; }
        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;
        public void Start() => Phone.Accelerometers.Add(this);
        public void Stop() => Phone.Accelerometers.Remove(this);
        internal void OnReadingChanged(AccelerometerReadingEventArgs e) => ReadingChanged?.Invoke(this, e);
    }
}

namespace System.IO.IsolatedStorage
{
    // The app's settings, written to .NET's isolated storage on each change and read again at the next launch.
    public sealed class IsolatedStorageSettings
    {
        internal static IsolatedStorageSettings Current;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static IsolatedStorageSettings ApplicationSettings => Current ??= Load();
        public bool Contains(string key) => values.ContainsKey(key);
        public object this[string key] { get => values[key]; set { values[key] = value; Save(); } }
        public void Add(string key, object value) { values.Add(key, value); Save(); }

        // A line a setting: key, type and value, split by tabs.
        static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using var store = IsolatedStorageFile.GetUserStoreForAssembly();
            if (!store.FileExists("settings"))
                return settings;
            using var reader = new StreamReader(store.OpenFile("settings", FileMode.Open));
            foreach (var line in reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                var cells = line.Split('\t');
                // Values go through text with their type name, so only types that
                // Convert.ChangeType can read back survive a launch; the phone's settings
                // serialize the objects themselves.
                settings.values[cells[0]] = Convert.ChangeType(cells[2], Type.GetType(cells[1]), CultureInfo.InvariantCulture);
            }
            return settings;
        }

        /// <summary>
        /// Private here, and it rewrites the whole file; the phone's class has a public Save and
        /// also writes when the app closes.
        /// </summary>
        void Save()
        {
            using var store = IsolatedStorageFile.GetUserStoreForAssembly();
            using var writer = new StreamWriter(store.CreateFile("settings"));
            foreach (var pair in values)
                writer.Write(pair.Key + "\t" + pair.Value.GetType() + "\t" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture) + "\n");
        }
    }
}
