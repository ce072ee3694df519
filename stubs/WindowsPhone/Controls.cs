// Stand-in for the phone's System.Windows.Controls: the panels and controls the views use.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public sealed class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement owner;
        internal UIElementCollection(UIElement owner) { this.owner = owner; }
        /// <summary>
        /// An element that already has a parent is simply re-parented here, where Silverlight
        /// throws.
        /// </summary>
        protected override void InsertItem(int index, UIElement item) { item.Parent = owner; base.InsertItem(index, item); }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        internal override IEnumerable<UIElement> VisualChildren() => Children;
    }

    public class Canvas : Panel
    {
        public static double GetLeft(UIElement element) => element.Left;
        public static void SetLeft(UIElement element, double length) => element.Left = length;
        public static double GetTop(UIElement element) => element.Top;
        public static void SetTop(UIElement element, double length) => element.Top = length;
    }

    public class ContentControl : FrameworkElement
    {
        object content;
        public object Content { get => content; set { content = value; if (value is UIElement element) element.Parent = this; } }
        internal override IEnumerable<UIElement> VisualChildren() => content is UIElement element ? new[] { element } : new UIElement[0];
    }

    public class UserControl : ContentControl { }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;
        internal void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class TextBlock : FrameworkElement { public string Text { get; set; } }

    public class Image : FrameworkElement { public ImageSource Source { get; set; } }
}
