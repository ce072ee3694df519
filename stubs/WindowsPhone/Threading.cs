// Stand-in for the phone's System.Windows.Threading: the UI queue and its timers, run by the phone's frames.
using Microsoft.Devices;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        internal static readonly Dispatcher Main = new Dispatcher();
        public void BeginInvoke(Action a) => Phone.Queue.Enqueue(a);
    }

    public class DispatcherTimer
    {
        internal TimeSpan Due;
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;
        internal void OnTick() => Tick?.Invoke(this, EventArgs.Empty);

        public void Start()
        {
            Due = Phone.Now + Interval;
            if (!Phone.Timers.Contains(this))
                Phone.Timers.Add(this);
        }

        public void Stop() => Phone.Timers.Remove(this);
    }
}
