// Stand-in for the phone's frame, pages and application service (System.Windows.Navigation, Microsoft.Phone.Controls and .Shell).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }

    public class NavigationFailedEventArgs : EventArgs { }

    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) => frame.Navigate(source);
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        internal PhoneApplicationFrame Frame;
        public NavigationService NavigationService => new NavigationService(Frame);
        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
        /// <summary>
        /// The first frame built is the one the phone navigates and shows, whether or not the app
        /// sets it as RootVisual.
        /// </summary>
        public PhoneApplicationFrame() { Devices.Phone.Frame ??= this; }
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        // Creates the x:Class that the uri's xaml names; a uri that names no page fails the navigation.
        public bool Navigate(Uri source)
        {
            // Done at once: the page is built and shown before Navigate returns, where the phone's
            // navigation completes after the call.
            var type = Xaml.Read(source)?.Attribute(Xaml.X + "Class") is XAttribute name ? Xaml.Find(name.Value) : null;
            if (type == null)
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
            else
            {
                var page = (PhoneApplicationPage)Activator.CreateInstance(type);
                if (Content is PhoneApplicationPage old)
                    backStack.Push(old);
                Show(page);
            }
            return type != null;
        }

        internal bool GoBack()
        {
            if (backStack.Count == 0)
                return false;
            Show(backStack.Pop());
            return true;
        }

        void Show(PhoneApplicationPage page)
        {
            var e = new NavigationEventArgs();
            (Content as PhoneApplicationPage)?.OnNavigatedFrom(e);
            Content = page;
            page.Frame = this;
            page.OnNavigatedTo(e);
            Navigated?.Invoke(this, e);
            // Loaded is raised on the page only, not on the elements inside it as on the phone.
            page.OnLoaded();
        }
    }

    public class TransitionFrame : PhoneApplicationFrame { }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
#pragma warning disable CS0067 // the phone never sends the app to the background here
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
#pragma warning restore CS0067
        internal void OnLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void OnClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }
}
