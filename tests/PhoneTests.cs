using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace 恭喜发财.Tests
{
    // Launches the app as the phone does and reads its screen as the console prints it.
    public abstract class PhoneTests
    {
        protected readonly StringWriter Said = new StringWriter();

        protected PhoneTests()
        {
            Phone.Out = Said;
            Phone.Launch(typeof(App).Assembly);
        }

        // Each visible coin: its frame and its place.
        protected static (string Frame, double X, double Y)[] Coins() =>
            Regex.Matches(Phone.Screen(), @"money/(m\d\d)\.png (\S+) (\S+)")
                .Select(m => (m.Groups[1].Value, double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture))).ToArray();
    }

    public class TitleTests : PhoneTests
    {
        [Fact]
        public void StartShowsTheFrameWithMainPage()
        {
            var app = (App)Application.Current;
            Assert.IsType<TransitionFrame>(app.RootVisual);
            Assert.Same(app.RootFrame, app.RootVisual);
            Assert.StartsWith("page MainPage\n", Phone.Screen());
        }

        [Fact]
        public void TitleTossesACoinEvery500msThatSpinsAndStopsDriftingWhenItsJumpEnds()
        {
            Phone.Wait(1.25);
            var before = Coins();
            Assert.Equal(2, before.Length);
            Phone.Wait(0.1);
            var after = Coins();
            Assert.NotEqual(before[0].Frame, after[0].Frame);
            Assert.Equal((before[0].X, before[0].Y), (after[0].X, after[0].Y));
            Assert.NotEqual(before[1].X, after[1].X);
            Phone.Press("test");
            Assert.Equal(after.Append(("m00", 200, 600)), Coins());
        }
    }
}
