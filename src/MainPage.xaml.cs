/*
 * Title page that keeps a stream of coins flying: a 500 ms dispatcher timer adds one coin per tick
 * to gameCanvas and keeps at most ten. The timer's handler is hooked once on Loaded, the timer
 * restarts on each arrival at the page and stops on leaving, when every coin is disposed.
 * StartGame_Click opens the game page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace 恭喜发财
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Spawn timer; its Tick handler and 500 ms interval are set in MainPage_Loaded.
        /// </summary>
        System.Windows.Threading.DispatcherTimer selfloop = new System.Windows.Threading.DispatcherTimer();
        System.Random random = new Random((int)DateTime.Now.Ticks);
        
        // Constructor
        public MainPage()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            //set game state
            selfloop.Stop();
            // Goes backwards so RemoveAt leaves unvisited indices in place; disposing stops each
            // coin's timer.
            for (int i = gameCanvas.Children.Count - 1; i >= 0; i--)
            {
                var temp = gameCanvas.Children[i] as IDisposable;
                if (temp != null)
                    temp.Dispose();
                gameCanvas.Children.RemoveAt(i);
            }
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            selfloop.Start();
            base.OnNavigatedTo(e);
        }
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            //add game state event handler
            Loaded -= new RoutedEventHandler(MainPage_Loaded);
            // The handler unsubscribes itself just before this, so it runs on the first Loaded
            // only and Tick is hooked once.
            selfloop.Tick += new EventHandler(selfloop_Tick);
            selfloop.Interval = TimeSpan.FromMilliseconds(500);
            selfloop.Start();

        }

        private void selfloop_Tick(object sender, EventArgs e)
        {
            AddGold();
        }

        private void StartGame_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/恭喜发财;component/Game.xaml", UriKind.Relative));
        }

        private void test_click(object sender, RoutedEventArgs e)
        {
            AddGold();
        }
        private void AddGold()
        {
            Gold temp = new Gold();
            int speed = 12;
            // Same spread as in Game: a horizontal step in (-6, 6] per tick.
            temp.Speed = speed / 2 - (random.NextDouble() + random.Next(0, speed));
            // Jumps here run from -100 to -164, always higher than in Game, where they stay
            // between 0 and -99.
            temp.JumpEndY = -100 - random.Next(0, 65);
            // The oldest coin goes once 10 are up, so coins and their timers don't pile up.
            if (gameCanvas.Children.Count >= 10)
            {
                (gameCanvas.Children[0] as Gold).Dispose();
                gameCanvas.Children.RemoveAt(0);
            }
            gameCanvas.Children.Add(temp);
            temp.X = 200;
            temp.Y = 600;
            temp.BeginMove();
        }
    }
}
