/*
 * Animated coin control. A 33 ms dispatcher timer flips through the frame children of LayoutRoot
 * and drifts the coin sideways by Speed until the ANI_Move storyboard completes. The owner sets
 * Speed, JumpEndY and the position, then calls BeginMove. Taps are checked with IsHit, and
 * BeginMoveTo starts the ANI_MoveTO flight, stops further hits and later reports through
 * OnMoveToEnd. Dispose stops the timer and both storyboards and releases the images.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace 恭喜发财
{
    /// <summary>
    /// Game scores Gold at 5 and Silver at 1.
    /// </summary>
    public enum EmGoldType{        
        Gold=0,
        Silver=1
    }
    public partial class Gold : UserControl,IDisposable
    {
        /// <summary>
        /// dispatcher timer
        /// </summary>
        System.Windows.Threading.DispatcherTimer selfloop = new System.Windows.Threading.DispatcherTimer();    
        /// gold style is silver or gold
        private EmGoldType thisGoldType = EmGoldType.Silver;
        //gold style is end,is can click
        private bool isEnd = false;
        //gold style is end move to,it has canvas
        private bool isClip=false;        
        /// <summary>
        /// gold animation event
        /// </summary>  
        public Action<Gold> OnClick;
        /// <summary>
        /// Called when the flight started by BeginMoveTo finishes; Game uses it to remove and score
        /// the coin.
        /// </summary>
        public Action<Gold> OnMoveToEnd;
        public Gold()
        {
            InitializeComponent();
            // The tick and ANI_Move completion handlers are hooked once here, and Dispose unhooks
            // them.
            selfloop.Tick += new EventHandler(selfloop_Tick);
            selfloop.Interval = TimeSpan.FromMilliseconds(33);
            ANI_Move.Completed += new EventHandler(ANI_Move_Completed);            
        }
        /// <summary>
        /// gold move is end gold can click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ANI_Move_Completed(object sender, EventArgs e)
        {
            // Ends the sideways drift in selfloop_Tick, while frame flipping keeps running.
            isEnd = true;
        }
        /// <summary>
        /// point is clik gold?
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public bool IsHit(Point pt)
        {
            // A coin already flying away never counts as hit.
            if (isClip)
                return false;
            else
            {
                //immobile gold. is click return true;
                Rect r = new Rect(X, Y + JumpEndY, 64, 64);
                // The box is 64 by 64 at the coin's left edge, raised by JumpEndY. For example, X
                // 200, Y 600 and JumpEndY -50 give x 200 to 264 and y 550 to 614.
                return r.Contains(pt);
            }                
        }        
        public double X
        {
            // The position lives in the Canvas.Left and Canvas.Top attached properties.
            get { return Canvas.GetLeft(this); }
            set { Canvas.SetLeft(this, value); }
        }
        public double Y
        {
            get { return Canvas.GetTop(this); }
            set { Canvas.SetTop(this, value); }
        }
        public double Speed { get; set; }
        /// <summary>
        /// dispatcher timer tick event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void selfloop_Tick(object sender, EventArgs e)
        {
            if (!isEnd)
                X += Speed;
            // Shows exactly one frame per tick, cycling indices 0 to 9, so LayoutRoot needs at
            // least ten children; at 33 ms one cycle takes about 330 ms.
            foreach (var temp in LayoutRoot.Children)
                temp.Visibility = Visibility.Collapsed;
            LayoutRoot.Children[iframe].Visibility = Visibility.Visible;
            iframe++;
            if (iframe >= 10)
                iframe = 0;
        }
        /// <summary>
        /// toggle gold animation
        /// </summary>
        public void BeginMove()
        {
            // Resets the drift flag before starting both the timer and the storyboard.
            isEnd = false;
            selfloop.Start();
            ANI_Move.Begin();
        }
        public double TargetX
        {            
            set {                
                // Write-only: the values go straight into the named targetX and targetY elements
                // from the markup.
                targetX.Value = value;}
        }
        public double TargetY
        {            
            set {                
                targetY.Value = value;}
        }
        public void BeginMoveTo(double x,double y)
        {            
            TargetX=x;
            TargetY = y;       
            ANI_MoveTO.Completed+=new EventHandler(ANI_MoveTO_Completed);
            ANI_MoveTO.Begin();
            isClip = true;
        }
        void ANI_MoveTO_Completed(object sender, EventArgs e)
        {
            // With no callback set, the coin simply stays where its flight ended.
            if (OnMoveToEnd != null)
                OnMoveToEnd(this);
        }
        /// <summary>
        /// gold jump height
        /// </summary>
        public double JumpEndY
        {
            get {
                // Backed by the named jumpEndY element, so the markup and IsHit read one shared
                // value.
                return jumpEndY.Value;
            }
            set {
                jumpEndY.Value = value;
            }
        }

        public void Dispose()
        {
            // Callbacks are cleared first, so a completion arriving later finds no callback and
            // does nothing.
            OnClick = null;
            OnMoveToEnd = null;
            // Dropping the image sources lets go of the frame bitmaps.
            foreach (var temp in LayoutRoot.Children)
            {
                var imagetemp = temp as Image;
                if (imagetemp != null)
                    imagetemp.Source = null;
            }
            ANI_MoveTO.Stop();
            ANI_MoveTO.Completed-=new EventHandler(ANI_MoveTO_Completed);
            OnClick = null;
            ANI_Move.Stop();
            ANI_Move.Completed-=new EventHandler(ANI_Move_Completed);
            selfloop.Stop();
            selfloop.Tick-=new EventHandler(selfloop_Tick);
            // The timer is nulled, so BeginMove or another Dispose after this call would fail.
            selfloop = null;
        }
        public EmGoldType ThisGlodType {
            get {
                return thisGoldType;
            }
            set {
                thisGoldType =value;
                // Only Gold swaps images: Image child i gets m1 followed by i as its png. Setting
                // Silver afterwards does not restore the originals.
                if (EmGoldType.Gold==value)
                    for (int i = 0; i < LayoutRoot.Children.Count; i++)
                    {
                        var imagetemp=LayoutRoot.Children[i] as Image;
                        if (imagetemp != null)
                            imagetemp.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/恭喜发财;component/Res/money/m1" + i + ".png", UriKind.Relative));
                    }                
            }
        }

        private void Gold_Click(object sender, RoutedEventArgs e)
        {
            
        }
        /// <summary>
        /// Index of the frame shown on the next tick; it wraps from 9 to 0.
        /// </summary>
        int iframe = 0;
    }
}
