// Stand-in for the phone's System.Windows.Media: transforms, the frame event, images and storyboards.
using System.Collections.Generic;
using System.IO;
using Microsoft.Devices;

namespace System.Windows.Media
{
    public class Transform : DependencyObject { }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class ImageSource : DependencyObject { }

    public static class CompositionTarget
    {
        public static event EventHandler Rendering { add => Phone.Rendering += value; remove => Phone.Rendering -= value; }
    }
}

namespace System.Windows.Media.Imaging
{
    public sealed class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource)
        {
            // A missing image throws here; the phone's BitmapImage raises ImageFailed instead.
            using (Application.Open(uriSource) ?? throw new FileNotFoundException("no image " + uriSource)) { }
            UriSource = uriSource;
        }

        public Uri UriSource { get; }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject { internal string TargetName, TargetProperty; }

    public sealed class EasingDoubleKeyFrame : DependencyObject
    {
        public TimeSpan KeyTime { get; set; }
        public double Value { get; set; }
    }

    public sealed class DoubleAnimationUsingKeyFrames : Timeline { public List<EasingDoubleKeyFrame> KeyFrames { get; } = new List<EasingDoubleKeyFrame>(); }

    public sealed class Storyboard : Timeline
    {
        internal FrameworkElement Scope;
        TimeSpan start;
        public List<Timeline> Children { get; } = new List<Timeline>();
        public event EventHandler Completed;
        public static void SetTargetName(Timeline element, string name) => element.TargetName = name;
        public static void SetTargetProperty(Timeline element, string path) => element.TargetProperty = path;
        public void Stop() => Phone.Storyboards.Remove(this);

        public void Begin()
        {
            start = Phone.Now;
            if (!Phone.Storyboards.Contains(this))
                Phone.Storyboards.Add(this);
        }

        // Sets the value of each key frame whose time has passed; Completed once all have.
        internal void Step()
        {
            // Values jump to each key frame once its time is reached, with no easing between
            // frames as on the phone, and TargetProperty must be a plain property name, not a
            // property path.
            var done = true;
            foreach (DoubleAnimationUsingKeyFrames animation in Children)
            {
                var target = Scope.FindName(animation.TargetName);
                foreach (var frame in animation.KeyFrames)
                    if (frame.KeyTime <= Phone.Now - start)
                        target.GetType().GetProperty(animation.TargetProperty).SetValue(target, frame.Value);
                    else
                        done = false;
            }
            if (done)
            {
                Stop();
                Completed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
