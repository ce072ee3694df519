using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace 恭喜发财.Tests
{
    // Launches the app as the phone does and reads its screen as the console prints it.
    public abstract class PhoneTests
    {
        /// <summary>
        /// Catches Phone.Out, such as the vibrate lines; xUnit builds a new object per test, so
        /// each test starts with it empty.
        /// </summary>
        protected readonly StringWriter Said = new StringWriter();

        protected PhoneTests()
        {
            Phone.Out = Said;
            // Launch clears the queue, timers, frame and cached settings an earlier test left,
            // then runs the app to its first page.
            Phone.Launch(typeof(App).Assembly);
        }

        protected static FrameworkElement Page => (FrameworkElement)((App)Application.Current).RootFrame.Content;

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
            // With a coin every 500 ms, two are tossed by 1.25 s, at about 0.5 s and 1.0 s.
            Phone.Wait(1.25);
            var before = Coins();
            Assert.Equal(2, before.Length);
            Phone.Wait(0.1);
            var after = Coins();
            Assert.NotEqual(before[0].Frame, after[0].Frame);
            Assert.Equal((before[0].X, before[0].Y), (after[0].X, after[0].Y));
            Assert.NotEqual(before[1].X, after[1].X);
            // Press runs only the click, with no frame in between, so the listed coins keep their
            // state and the new one starts as m00 at (200, 600).
            Phone.Press("test");
            Assert.Equal(after.Append(("m00", 200, 600)), Coins());
            // Thirteen coins are tossed in all, yet ten are listed.
            for (int i = 0; i < 10; i++)
                Phone.Press("test");
            Assert.Equal(10, Coins().Length);
        }

        [Fact]
        public void StartGameOpensTheGameAndStopsTheToss()
        {
            Phone.Wait(0.6);
            var title = Page;
            Phone.Press("开始游戏");
            Assert.StartsWith("page Game\n", Phone.Screen());
            Phone.Wait(0.6);
            // The title page lives on in the back stack; 0.6 s later its canvas is empty, so the
            // toss stopped behind the game.
            Assert.Empty(((Canvas)title.FindName("gameCanvas")).Children);
        }

        [Fact]
        public void BackFromTheGameResumesTheTossAndBackFromTheTitleClosesTheApp()
        {
            var title = Page;
            Phone.Press("开始游戏");
            Phone.Back();
            Assert.Same(title, Page);
            // One coin after 0.6 s: the toss restarted when the title came back.
            Phone.Wait(0.6);
            Assert.Single(Coins());
            // The back stack is empty now, so Back closes the app.
            Phone.Back();
            Assert.False(Phone.Running);
        }
    }

    public class GameTests : PhoneTests
    {
        public GameTests()
        {
            Phone.Press("开始游戏");
        }

        Game Game => (Game)Page;

        // The label reads 不震动 while vibration is on.
        static void SetVibrate()
        {
            // Turns vibration on when the label shows it off; the setting is kept between
            // launches, so no test can count on its start value.
            if (Phone.Screen().Contains("button 震动\n"))
                Phone.Press("Btn_isVibrate");
        }

        [Fact]
        public void ClockShowsTheTimeSinceTheGameStarted()
        {
            var clock = (TextBlock)Game.FindName("texttime");
            // The clock reads minutes:seconds:milliseconds unpadded: after 0.3 s the milliseconds
            // are 200 to 999, and 1 min 5 s 42 ms reads 1:5:42.
            Phone.Wait(0.3);
            Assert.Matches(@"^0:0:[2-9]\d\d$", clock.Text);
            Game.UpdateToTime(new TimeSpan(0, 0, 1, 5, 42));
            Assert.Equal("1:5:42", clock.Text);
        }

        [Fact]
        public void AShakeThrowsACoinAndVibrates()
        {
            SetVibrate();
            // A reading at rest, then one 1.5 off on X and Y, counts as a shake.
            Phone.Accel(0, 0, 0);
            Phone.Accel(1.5, 1.5, 0);
            Phone.Wait(0.1);
            Assert.Single(Coins());
            Assert.Equal("vibrate 100 ms\n", Said.ToString());
        }

        [Fact]
        public void ASmallMoveThrowsNothingAndAThrowRaisesTheThreshold()
        {
            // A swing of 0.6 on X and Y and back throws nothing; a swing of 0.8 and back throws
            // one coin, not two.
            Phone.Accel(0, 0, 0);
            Phone.Accel(0.6, 0.6, 0);
            Phone.Accel(0, 0, 0);
            Phone.Wait(0.1);
            Assert.Empty(Coins());
            Phone.Accel(0.8, 0.8, 0);
            Phone.Accel(0, 0, 0);
            Phone.Wait(0.1);
            Assert.Single(Coins());
        }

        [Fact]
        public void ATapOnACoinCollectsItOnceAndATapBesideItNothing()
        {
            Phone.Press("test");
            Phone.Wait(0.6);
            var coin = Coins().Single();
            // X and Y are the coin image's top-left on the page: 70 across misses it, while 32
            // across and 32 down hits it.
            Phone.Tap(coin.X + 70, coin.Y + 32);
            Phone.Wait(0.6);
            Assert.Single(Coins());
            Phone.Tap(coin.X + 32, coin.Y + 32);
            Phone.Tap(coin.X + 32, coin.Y + 32);
            Phone.Wait(0.6);
            Assert.Empty(Coins());
            // Frames m10 to m19 are gold, worth 5, the others 1; the two taps scored once.
            Assert.Contains("\ntext " + (coin.Frame[1] == '1' ? 5 : 1) + "\n", Phone.Screen());
        }

        [Fact]
        public void GoldScoresFiveAndSilverOne()
        {
            // Scores add up: 0 + 5 for gold, then 5 + 1 for a coin of the default type.
            Game.OnGoldMoveToEnd(new Gold { ThisGlodType = EmGoldType.Gold });
            Assert.Equal(5, Game.Scroce);
            Game.OnGoldMoveToEnd(new Gold());
            Assert.Equal(6, Game.Scroce);
        }

        [Fact]
        public void AGoldCoinShowsTheGoldFrames()
        {
            var frames = ((Canvas)new Gold { ThisGlodType = EmGoldType.Gold }.FindName("LayoutRoot")).Children;
            Assert.Equal(Enumerable.Range(10, 10).Select(i => "/恭喜发财;component/Res/money/m" + i + ".png"), frames.Select(i => ((BitmapImage)((Image)i).Source).UriSource.OriginalString));
        }

        [Fact]
        public void TheVibrationSettingFlipsItsLabelAndIsKeptForTheNextLaunch()
        {
            SetVibrate();
            Phone.Press("Btn_isVibrate");
            Assert.Contains("button 震动\n", Phone.Screen());
            // Close and Launch drop the cached settings, so the label after relaunch comes from
            // storage.
            Phone.Close();
            Phone.Launch(typeof(App).Assembly);
            Phone.Press("开始游戏");
            Assert.Contains("button 震动\n", Phone.Screen());
            Phone.Press("test");
            Assert.Empty(Said.ToString());
        }

        [Fact]
        public void TheShakeTipSwings()
        {
            Assert.Contains("text 摇一摇\n", Phone.Screen());
            Phone.Wait(0.3);
            Assert.Matches(@"Res/phone\.png (190|210) 250\n", Phone.Screen());
        }

        [Fact]
        public void AboutOpensFromTheGameAndBackReturnsToIt()
        {
            SetVibrate();
            var game = Game;
            game.Scroce = 5;
            Assert.False(game.NavigationService.Navigate(new Uri("/Nowhere.xaml", UriKind.Relative)));
            Phone.Press("关于");
            Assert.StartsWith("page About\ntext 恭喜发财\n", Phone.Screen());
            var clock = (TextBlock)game.FindName("texttime");
            var time = clock.Text;
            // While About shows, the game's clock holds still and a shake does not vibrate; after
            // Back a shake vibrates again.
            Phone.Accel(0, 0, 0);
            Phone.Accel(1.5, 1.5, 0);
            Phone.Wait(0.1);
            Assert.Equal(time, clock.Text);
            Assert.Empty(Said.ToString());
            Phone.Back();
            Assert.Same(game, Page);
            Assert.Contains("\ntext 5\n", Phone.Screen());
            Phone.Accel(0, 0, 0);
            Phone.Accel(1.5, 1.5, 0);
            Phone.Wait(0.1);
            Assert.Equal("vibrate 100 ms\n", Said.ToString());
        }
    }
}
