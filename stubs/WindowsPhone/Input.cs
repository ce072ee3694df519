// Stand-in for the phone's System.Windows.Input: a tap as a touch frame and a mouse button.
using System.Collections.ObjectModel;

namespace System.Windows.Input
{
    public enum TouchAction { Down, Move, Up }

    public class MouseButtonEventArgs : RoutedEventArgs
    {
        readonly Point point;
        internal MouseButtonEventArgs(Point point) { this.point = point; }
        public Point GetPosition(UIElement relativeTo) => relativeTo?.FromPage(point) ?? point;
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public sealed class TouchPoint
    {
        public TouchAction Action { get; internal set; }
        public Point Position { get; internal set; }
    }

    public sealed class TouchPointCollection : Collection<TouchPoint> { }

    public sealed class TouchFrameEventArgs : EventArgs
    {
        readonly Point point;
        internal bool Suspended;
        internal TouchFrameEventArgs(Point point) { this.point = point; }
        public TouchPointCollection GetTouchPoints(UIElement relativeTo) => new TouchPointCollection { GetPrimaryTouchPoint(relativeTo) };
        /// <summary>
        /// Each tap is one frame with a single Down point; no Move or Up follows, unlike the
        /// phone's, which reports later moves and the lift.
        /// </summary>
        public TouchPoint GetPrimaryTouchPoint(UIElement relativeTo) => new TouchPoint { Action = TouchAction.Down, Position = relativeTo?.FromPage(point) ?? point };
        public void SuspendMousePromotionUntilTouchUp() => Suspended = true;
    }

    public static class Touch
    {
        public static event EventHandler<TouchFrameEventArgs> FrameReported { add => Microsoft.Devices.Phone.FrameReported += value; remove => Microsoft.Devices.Phone.FrameReported -= value; }
    }
}
