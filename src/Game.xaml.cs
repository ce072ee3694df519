/*
 * Runs the coin-catching game page. Shaking the phone spawns coins on gameCanvas, and tapping a
 * coin flies it away and adds to the score. A shake is found by comparing each accelerometer
 * reading with the one before it. Readings arrive outside the UI thread, so coin creation is
 * posted to the Dispatcher. The per-frame Rendering handler advances the on-screen clock and
 * slowly lowers the shake threshold, which each spawn raises. Touch and mouse input both lead to
 * OnMouseLeftDown, which tests coins in child order. Arriving at the page hooks touch, rendering
 * and the sensor; leaving unhooks them and disposes every coin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Devices.Sensors;


namespace 恭喜发财
{
    public partial class Game : PhoneApplicationPage
    {
        private Accelerometer accelerometer = new Accelerometer();
        /// <summary>
        /// True until the first reading, which only records the baseline and spawns nothing.
        /// </summary>
        private bool isfrist = true;
        /// <summary>
        /// The previous reading's axes: each later reading is measured against these and then
        /// replaces them.
        /// </summary>
        double o_x, o_y, o_z;
        /// <summary>
        /// Shake threshold. It starts at 1, grows by 0.5 for each shake-spawned coin and decays by
        /// 0.01 per rendered frame while above 1.
        /// </summary>
        double max_3Ddistance = 1;
        /// <summary>
        /// Time of the previous rendered frame. It keeps moving while paused, so resuming does not
        /// add the paused gap.
        /// </summary>
        DateTime lasttime = DateTime.Now;
        TimeSpan runtime;
        bool isRun = false;
        Random random = new Random((int)DateTime.Now.Ticks);
        Microsoft.Devices.VibrateController vc = Microsoft.Devices.VibrateController.Default;

        /// <summary>
        /// Vibration preference kept in isolated storage application settings. It reads as true
        /// when never set; the setter adds the key on first write and overwrites it afterwards.
        /// </summary>
        private bool isVibrate
        {
            get {
                var settings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;
                if (settings.Contains("isVibrate"))
                    return (bool)settings["isVibrate"];
                else
                    return true;
            }
            set {
                var settings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;
                if (settings.Contains("isVibrate"))
                    settings["isVibrate"] = value;
                else
                    settings.Add("isVibrate", value);
            }
        }
        
        public Game()
        {
            InitializeComponent();

            //init data 
            Start(TimeSpan.Zero);
            //init event
            gameCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(gameCanvas_MouseLeftButtonDown);
            //init accelerometer
            accelerometer.ReadingChanged += new EventHandler<AccelerometerReadingEventArgs>(accelerometer_ReadingChanged);
            // Readings are requested every 500 ms, so a shake is judged as the change across that
            // span.
            accelerometer.TimeBetweenUpdates = TimeSpan.FromMilliseconds(500);

            // The label follows the stored setting, using the same choice Button_Click makes after
            // a toggle.
            if (!isVibrate)
                Btn_isVibrate.Content = "震动";
            else
                Btn_isVibrate.Content = "不震动";
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            Touch.FrameReported += Touch_FrameReported;
            //add event listener
            CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
            accelerometer.Start();
            base.OnNavigatedTo(e);
        }
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            Touch.FrameReported -= Touch_FrameReported;
            // A new delegate for the same instance method compares equal, so this removes the
            // handler added in OnNavigatedTo.
            CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);
            accelerometer.Stop();
            // Walks backwards so that RemoveAt never shifts a child not yet visited; disposing
            // stops each coin's timer and storyboards.
            for (int i = gameCanvas.Children.Count - 1; i >= 0; i--)
            {
                var temp = gameCanvas.Children[i] as IDisposable;
                if (temp != null)
                    temp.Dispose();
                gameCanvas.Children.RemoveAt(i);
            }
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Called for sensor updates rather than on the UI thread, which is why AddGold is posted
        /// through the Dispatcher.
        /// </summary>
        private void accelerometer_ReadingChanged(object sender, AccelerometerReadingEventArgs e)
        {
            if (true == isfrist)
            {
                isfrist = false;
                o_x = e.X;
                o_y = e.Y;
                o_z = e.Z;
            }
            else
            {
                var z_size = Math.Abs(e.Z - o_z);
                var xy_size = Math.Sqrt(Math.Pow(e.X - o_x, 2) + Math.Pow(e.Y - o_y, 2));
                // This is the straight-line distance between this reading and the previous one.
                // For example, a change of (0.6, 0.8, 0) gives 1.0, which does not exceed the
                // starting threshold of 1.
                var distance3D = Math.Sqrt(Math.Pow(z_size ,2) + Math.Pow(xy_size, 2));
                if (distance3D > max_3Ddistance)
                {
                    // Raising the bar means a follow-up shake must be stronger to spawn another
                    // coin, until the per-frame decay brings the bar back down.
                    max_3Ddistance += 0.5;
                    Dispatcher.BeginInvoke(()=>
                        {
                            AddGold();
                        });
                }
                // The comparison is always with the immediately previous reading, not the first
                // one.
                o_x = e.X;
                o_y = e.Y;
                o_z = e.Z;
            }
        }
        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // While not running, only the timestamp advances, so no time accumulates.
            if (false == isRun)
                lasttime = DateTime.Now;

            else
            {
                // Adds the wall-clock gap since the previous frame, so the clock does not depend
                // on frame rate.
                TimeSpan span = DateTime.Now - lasttime;
                lasttime = DateTime.Now;
                runtime += span;
                UpdateToTime(runtime);
                // Decay stops once the threshold is back near 1; for example, from 1.5 it takes 50
                // frames.
                if (max_3Ddistance > 1)
                    max_3Ddistance -= 0.01;
            }
        }
        public void Start(TimeSpan t)
        {
            // Either branch leaves runtime at zero and shows it; the argument's value is never
            // kept.
            if (t == TimeSpan.Zero)
            {
                UpdateToTime(t);
                runtime = t;
            }
            else
            {
                runtime = new TimeSpan();
                UpdateToTime(runtime);
            }
            isRun = true;
        }

        public void UpdateToTime(TimeSpan t)
        {
            // Fields are not zero-padded, and Minutes wraps at 60; for example, 1 min 5 s 30 ms
            // shows as 1:5:30.
            texttime.Text = t.Minutes.ToString() + ":" + t.Seconds.ToString() + ":" + t.Milliseconds.ToString();
        }
        
        private void Test_Click(object sender, RoutedEventArgs e)
        {
            AddGold();
        }
        private void AddGold()
        {
            Gold temp = new Gold();
            // About 70 percent of coins become Gold; the rest keep the Silver default.
            if (random.Next(100) < 70)
                temp.ThisGlodType = EmGoldType.Gold;  
            int speed = 12;
            // Integer 12/2 is 6, minus a value in [0, 12), so the step per tick lies in (-6, 6].
            // For example, 0.25 and 3 give 2.75.
            temp.Speed = speed / 2 - (random.NextDouble() + random.Next(0, speed));
            // Jump height is between 0 and -99. IsHit uses it to place the hit box.
            temp.JumpEndY = -random.Next(0, 100);            
            gameCanvas.Children.Add(temp);
            // Every coin starts at the same spawn point once it is on the canvas.
            temp.X = 200;
            temp.Y = 600;
            temp.BeginMove();

            // Each spawned coin buzzes for 100 ms when vibration is enabled.
            if (isVibrate)
                vc.Start(TimeSpan.FromMilliseconds(100));
        }

        public void OnGlodClick(Gold g)
        {            
            // BeginMoveTo sets isClip, after which IsHit rejects this coin, so each coin can be
            // collected only once.
            g.OnClick = null;
            // The flight target comes from the current position; for example, a coin at (260, 600)
            // is sent (-260, 120).
            g.BeginMoveTo(-g.X, 720-g.Y);
            // The callback is attached after Begin, which works because storyboard completion
            // arrives later.
            g.OnMoveToEnd = OnGoldMoveToEnd;            
        }
        public void OnGoldMoveToEnd(Gold g)
        {
            // The coin is removed and disposed before scoring: Gold is worth 5, Silver 1.
            gameCanvas.Children.Remove(g);
            g.Dispose();
            if (g.ThisGlodType == EmGoldType.Gold)
                Scroce += 5;
            else
                Scroce += 1;
        }
        int sroce;
        /// <summary>
        /// The setter keeps the money text in step with the score.
        /// </summary>
        public int Scroce {
            get {
                return sroce;
            }
            set {
                sroce = value;
                textmoney.Text = value.ToString();
            }
        }
        /// <summary>
        /// Mouse input reaches the same hit test as touch. Touch_FrameReported keeps a primary
        /// touch-down from also arriving here.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            OnMouseLeftDown(e.GetPosition(gameCanvas));
            base.OnMouseLeftButtonDown(e);
        }
        private void gameCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        void Touch_FrameReported(object sender, TouchFrameEventArgs e)
        {
            // Positions are relative to gameCanvas, so they match the coin coordinates used by
            // IsHit.
            TouchPointCollection touchPoints = e.GetTouchPoints(this.gameCanvas);
            // The touch is handled here, so the phone must not promote it to OnMouseLeftButtonDown too.
            TouchPoint primary = e.GetPrimaryTouchPoint(null);
            if (primary != null && primary.Action == TouchAction.Down)
                e.SuspendMousePromotionUntilTouchUp();

            // Each new contact, not only the primary one, gets its own hit test.
            foreach (TouchPoint touchPoint in touchPoints)
            {
                switch (touchPoint.Action)
                {
                    case TouchAction.Down:                        
                        OnMouseLeftDown(touchPoint.Position);
                        break;
                    case TouchAction.Move:
                        break;
                    case TouchAction.Up:
                        break;
                }
            }

        }

        /// <summary>
        /// Every canvas child is treated as a Gold. Only the first coin in child order whose box
        /// contains the point is collected.
        /// </summary>
        public void OnMouseLeftDown(Point pt)
        {
            for (int i = 0; i < gameCanvas.Children.Count; i++)
            {
                if ((gameCanvas.Children[i] as Gold).IsHit(pt))
                {
                    OnGlodClick(gameCanvas.Children[i] as Gold);
                    break;
            }   }}

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Flips the stored preference and relabels the button the same way the constructor
            // does.
            isVibrate = !isVibrate;
            if (!isVibrate)
                Btn_isVibrate.Content = "震动";
            else
                Btn_isVibrate.Content = "不震动";
        }


        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
        }
    }
}
