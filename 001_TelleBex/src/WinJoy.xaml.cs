/*
 * Turns three on-screen joysticks into velocity commands for a motion card, polled every 200 ms by
 * a timer. Each tick scales the stick deflections and sends a move only when a value changed since
 * the last tick. Connect2Card picks the target card and decides whether the third stick drives a
 * second card found in Core.Cards or the card's own A axis. The scale slider and the X/Y toggle
 * borders adjust the commands, and closing stops and disposes the timer.
 */
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace TelleBex
{
    public partial class WinJoy : Window
    {
        private static PowerStopwatch m_StopWatch = new PowerStopwatch();
        private static int m_NumWin = 0;
        private IMotionCard DisplayCard = null;
        private IMotionCard CondensorCard = null;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. It starts polling in the
        /// constructor, before any card is connected.
        /// </summary>
        public System.Timers.Timer Timer = new System.Timers.Timer();
        /// <summary>
        /// Values from the last tick; a new command goes out only when a current value differs from
        /// these.
        /// </summary>
        private double XPrev = 0;
        private double YPrev = 0;
        private double ZPrev = 0;
        private double CPrev = 0;
        private double _Scale = 0.1;

        private bool _closed = false;

        private bool XEnabled = true;
        private bool YEnabled = true;

        public WinJoy()
        {
            this.InitializeComponent();
            Timer.Interval = 200;
            Timer.Elapsed += Timer_Tick;
            Timer.Start();
            joyXY.SetLabel("XY");
            joyZ.SetLabel("Z");
            // The Z and C sticks move only vertically, so Timer_Tick reads just their Y
            // deflection.
            joyZ.XAxisEnabled = false;
            joyC.SetLabel("C");
            joyC.XAxisEnabled = false;

            if(m_NumWin == 0)
                Core.Closing += CloseUseage;
            Interlocked.Increment(ref m_NumWin);
        }

        public void Connect2Card(Card TheCard)
        {
            if (TheCard is IMotionCard)
            {
                Title = WindowHelper.GetTitle("W_JY_TitleDesc", TheCard);
                DisplayCard = (IMotionCard)TheCard;
                // For type codes 111 or 118, the first IMotionCard of type 112 in Core.Cards
                // becomes the C stick's target, and the C column is shown at width 700. If none
                // exists, the column is left as it was.
                if (DisplayCard.Type == 111 || DisplayCard.Type == 118)
                {
                    CondensorCard = null;
                    foreach (Card crd in Core.Cards)
                    {
                        if (crd is IMotionCard && crd.Type == 112)
                        {
                            CondensorCard = (IMotionCard)crd;
                            HideC(false);
                            this.Width = 700;
                            break;
                        }
                    }
                }
                else if (DisplayCard is Motion2Card && (DisplayCard.AExists))
                {
                    joyC.SetLabel("A");
                    HideC(false);
                    this.Width = 700;
                }
            }
        }

        /// <summary>
        /// A cubic curve minus an offset. A raw value of 0.1 gives 0.001 × 1800 − 1.6 = 0.2, and
        /// 1.0 gives 1798.4, so the low end of the slider gives fine speeds.
        /// </summary>
        public double Scale
        {
            get
            {
                return (Math.Pow(_Scale, 3) * 1800.0) - 1.6;
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The negative scale inverts the signs. For example, a deflection of 0.5 at scale 0.2
            // becomes −0.1, which Convert.ToInt32 rounds to 0.
            double X = (joyXY.X() * (-Scale));
            double Y = (joyXY.Y() * (-Scale));
            double T = (joyZ.Y() * (-Scale));
            double C = (joyC.Y() * (-Scale));
            if (DisplayCard != null)
            {
                // A plain MotionCard ignores the C stick; a Motion2Card also takes C as its A axis
                // when AExists is set.
                if (DisplayCard is MotionCard)
                {
                    if ((XPrev != X) || (YPrev != Y) || (ZPrev != T))
                        DisplayCard.MoveVelocity(Convert.ToInt32(X), Convert.ToInt32(Y), Convert.ToInt32(T));
                }
                else if (DisplayCard is Motion2Card)
                {
                    if (DisplayCard.AExists)
                    {
                        if (((XPrev != X) || (YPrev != Y) || (ZPrev != T)) || (CPrev != C))
                            ((Motion2Card)DisplayCard).MoveVelocity(Convert.ToInt32(X), Convert.ToInt32(Y), Convert.ToInt32(T), Convert.ToInt32(C));
                    }
                    else
                    {
                        if ((XPrev != X) || (YPrev != Y) || (ZPrev != T))
                            ((Motion2Card)DisplayCard).MoveVelocity(Convert.ToInt32(X), Convert.ToInt32(Y), Convert.ToInt32(T));
                    }
                }
            }
            // The condensor card receives C on its third axis, with zero X and Y, and only when C
            // changed.
            if (CondensorCard != null && CPrev != C)
                CondensorCard.MoveVelocity(0, 0, Convert.ToInt32(C));

            // Stored on every tick, even with no card connected, so the first command after
            // connecting goes out only once a stick value changes.
            XPrev = X;
            YPrev = Y;
            ZPrev = T;
            CPrev = C;
        }


        private void HideC(bool hide)
        {
            if (hide == true)
                colC.Width = new GridLength(0, GridUnitType.Star);
            else
                colC.Width = new GridLength(2, GridUnitType.Star);
        }

        private void sldScale_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            _Scale = sldScale.Value;
        }
        private void CloseUseage()
        {
            m_StopWatch.Stop();
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _closed = true;
            Interlocked.Decrement(ref m_NumWin);
            if (m_NumWin <= 0)
            {
                Core.Closing -= CloseUseage;
                CloseUseage();
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_StopWatch.IsRunning == false)
                m_StopWatch.Start();
        }

        public bool WindowClosed()
        {
            return _closed;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _closed = true;
            // The timer is detached, stopped and disposed here, because Window_Closing only
            // updates the counters.
            Timer.Elapsed -= Timer_Tick;
            Timer.Stop();
            Timer.Dispose();
        }

        private void brdX_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each click toggles the XY stick's X axis; the border shows red while the axis is
            // disabled and green while it is enabled.
            if (XEnabled)
            {
                XEnabled = false;
                brdX.Background = (Brush)Resources["bshRed"];
            }
            else
            {
                XEnabled = true;
                brdX.Background = (Brush)Resources["bshGreen"];
            }
            joyXY.XAxisEnabled = XEnabled;
        }

        private void Label_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (YEnabled)
            {
                YEnabled = false;
                brdY.Background = (Brush)Resources["bshRed"];
            }
            else
            {
                YEnabled = true;
                brdY.Background = (Brush)Resources["bshGreen"];
            }
            joyXY.YAxisEnabled = YEnabled;
        }
    }
}
