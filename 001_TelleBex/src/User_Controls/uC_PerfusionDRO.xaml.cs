/*
 * Shows the live state of a connected perfusion card and sends the user's actions back to it. The
 * card reference DisplayCard is the shared state: Connect2Card stores it, binds the four
 * stored-speed buttons to it and starts a 200 ms DispatcherTimer. Each tick calls Display, which
 * reads PumpSpeed, MlMin and Valves() to drive the pump animation, the flow label and the
 * open/closed state of eight valves and two turn-wheel valves. Clicks on valves, the speed label,
 * the pause button and the stored-speed buttons write to the card only while DisplayCard is
 * non-null. Display(ProtocolStep) shows a step's valve mask instead and sets DisplayCard to null,
 * which disables those writes until Connect2Card is called again.
 */
using Obvavia.LLII_Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_PerfusionDRO.xaml
    /// </summary>
    public partial class uC_PerfusionDRO : UserControl
    {
        #region Public Functions
        /// <summary>
        /// Class constructor
        /// </summary>
        public uC_PerfusionDRO()
        {
            InitializeComponent();

            // Setup event handlers
            Valve1.Valve = (ushort)1;
            // All eight regular valves share ValveOpened and ValveClosed, so those handlers tell
            // valves apart only by args.Valve, never by sender.
            Valve1.OpenedClick += ValveOpened;
            Valve1.ClosedClick += ValveClosed;
            Valve2.Valve = (ushort)2;
            Valve2.OpenedClick += ValveOpened;
            Valve2.ClosedClick += ValveClosed;
            Valve3.Valve = (ushort)3;
            Valve3.OpenedClick += ValveOpened;
            Valve3.ClosedClick += ValveClosed;
            Valve4.Valve = (ushort)4;
            Valve4.OpenedClick += ValveOpened;
            Valve4.ClosedClick += ValveClosed;
            Valve5.Valve = (ushort)5;
            Valve5.OpenedClick += ValveOpened;
            Valve5.ClosedClick += ValveClosed;
            Valve6.Valve = (ushort)6;
            Valve6.OpenedClick += ValveOpened;
            Valve6.ClosedClick += ValveClosed;
            Valve7.Valve = (ushort)7;
            Valve7.OpenedClick += ValveOpened;
            Valve7.ClosedClick += ValveClosed;
            Valve8.Valve = (ushort)8;
            Valve8.OpenedClick += ValveOpened;
            Valve8.ClosedClick += ValveClosed;
            // The turn-wheel valves reuse the numbers 1 and 2 but go to separate handlers that
            // call TWOpen/TWClose, so they are not confused with regular valves 1 and 2.
            TWValve1.Valve = (ushort)1;
            TWValve1.OpenedClick += TWValveOpened;
            TWValve1.ClosedClick += TWValveClosed;
            TWValve2.Valve = (ushort)2;
            TWValve2.OpenedClick += TWValveOpened;
            TWValve2.ClosedClick += TWValveClosed;

            // Holds the eight regular valves in order 1 to 8.
            m_Valves = new uC_Valve[] {
                Valve1, Valve2,
                Valve3, Valve4,
                Valve5, Valve6,
                Valve7, Valve8 };
            // 200 ms means the card is polled about five times a second. The timer stays stopped
            // here and is started only by Connect2Card or StopTick(false).
            Timer.Interval = System.TimeSpan.FromMilliseconds(200);
            Timer.Tick += Timer_Tick;
            Timer.Stop();
            // The pause button stays hidden until a PerfusionCard is connected.
            btnPause.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Set bindings for class
        /// </summary>
        private void SetBindings()
        {
            // Each Source is the DisplayCard object at the time of the call, so this must run
            // after DisplayCard is assigned, as Connect2Card does. Calling SetBinding again on the
            // same property replaces the earlier binding, so reconnecting to another card rebinds
            // the buttons to it.
            System.Windows.Data.Binding myBindingCont1 = new System.Windows.Data.Binding("StoredSpeed1Content");
            myBindingCont1.Mode = System.Windows.Data.BindingMode.OneWay;
            myBindingCont1.Source = DisplayCard;
            btnSS1.SetBinding(Button.ContentProperty, myBindingCont1);
            System.Windows.Data.Binding myBindingVisi1 = new System.Windows.Data.Binding("StoredSpeed1Visibility");
            myBindingVisi1.Mode = System.Windows.Data.BindingMode.OneWay;
            myBindingVisi1.Source = DisplayCard;
            myBindingVisi1.Converter = new Converters.VisibilityConverter();
            btnSS1.SetBinding(Button.VisibilityProperty, myBindingVisi1);

            System.Windows.Data.Binding myBindingCont2 = new System.Windows.Data.Binding("StoredSpeed2Content");
            myBindingCont2.Mode = System.Windows.Data.BindingMode.OneWay;
            myBindingCont2.Source = DisplayCard;
            btnSS2.SetBinding(Button.ContentProperty, myBindingCont2);
            System.Windows.Data.Binding myBindingVisi2 = new System.Windows.Data.Binding("StoredSpeed2Visibility");
            myBindingVisi2.Mode = System.Windows.Data.BindingMode.OneWay;
            myBindingVisi2.Source = DisplayCard;
            myBindingVisi2.Converter = new Converters.VisibilityConverter();
            btnSS2.SetBinding(Button.VisibilityProperty, myBindingVisi2);

            System.Windows.Data.Binding myBindingCont3 = new System.Windows.Data.Binding("StoredSpeed3Content");
            myBindingCont3.Mode = System.Windows.Data.BindingMode.OneWay;
            myBindingCont3.Source = DisplayCard;
            btnSS3.SetBinding(Button.ContentProperty, myBindingCont3);
            System.Windows.Data.Binding myBindingVisi3 = new System.Windows.Data.Binding("StoredSpeed3Visibility");
            myBindingVisi3.Mode = System.Windows.Data.BindingMode.OneWay;
            myBindingVisi3.Source = DisplayCard;
            myBindingVisi3.Converter = new Converters.VisibilityConverter();
            btnSS3.SetBinding(Button.VisibilityProperty, myBindingVisi3);

            System.Windows.Data.Binding myBindingCont4 = new System.Windows.Data.Binding("StoredSpeed4Content");
            myBindingCont4.Mode = System.Windows.Data.BindingMode.OneWay;
            myBindingCont4.Source = DisplayCard;
            btnSS4.SetBinding(Button.ContentProperty, myBindingCont4);
            System.Windows.Data.Binding myBindingVisi4 = new System.Windows.Data.Binding("StoredSpeed4Visibility");
            myBindingVisi4.Mode = System.Windows.Data.BindingMode.OneWay;
            myBindingVisi4.Source = DisplayCard;
            myBindingVisi4.Converter = new Converters.VisibilityConverter();
            btnSS4.SetBinding(Button.VisibilityProperty, myBindingVisi4);
        }

        /// <summary>
        /// Timer tick event
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping before Display and starting after keeps ticks from queuing while Display
            // runs, and the next refresh comes 200 ms after this one finishes.
            Timer.Stop();
            Display();
            Timer.Start();
        }

        /// <summary>
        /// stop the timer tick
        /// </summary>
        /// <param name="stop">Flag to stop the timer</param>
        public void StopTick(bool stop)
        {
            // stop=true freezes the display. stop=false refreshes at once, so the user does not
            // wait up to 200 ms for the first update, then resumes polling.
            if (stop)
            {
                Timer.Stop();
            }
            else
            {
                Display();
                Timer.Start();
            }
        }

        /// <summary>
        /// Displays all valves on or off
        /// </summary>
        /// <param name="valves">Sets all valves</param>
        private void DisplayInternal(UInt16 valves)
        {
            // Setup opened/closed state of valves
            if ((valves & 1) != 0)
            {
                // Bit n of the mask drives valve n+1: bits 0 to 7 (1 to 128) are Valve1 to Valve8,
                // and bits 8 and 9 (256, 512) are the turn-wheel valves. Higher bits are ignored.
                // Each valve is written on each call, so a cleared bit closes a valve that was
                // open. For example, 261 = 256+4+1 opens Valve1, Valve3 and TWValve1 and closes
                // the rest.
                Valve1.State = true;
            }
            else
            {
                Valve1.State = false;
            }
            if ((valves & 2) != 0)
            {
                Valve2.State = true;
            }
            else
            {
                Valve2.State = false;
            }
            if ((valves & 4) != 0)
            {
                Valve3.State = true;
            }
            else
            {
                Valve3.State = false;
            }
            if ((valves & 8) != 0)
            {
                Valve4.State = true;
            }
            else
            {
                Valve4.State = false;
            }
            if ((valves & 16) != 0)
            {
                Valve5.State = true;
            }
            else
            {
                Valve5.State = false;
            }
            if ((valves & 32) != 0)
            {
                Valve6.State = true;
            }
            else
            {
                Valve6.State = false;
            }
            if ((valves & 64) != 0)
            {
                Valve7.State = true;
            }
            else
            {
                Valve7.State = false;
            }
            if ((valves & 128) != 0)
            {
                Valve8.State = true;
            }
            else
            {
                Valve8.State = false;
            }
            // The turn-wheel valves read bits 8 and 9, above the eight regular valves.
            if ((valves & 256) != 0)
            {
                TWValve1.State = true;
            }
            else
            {
                TWValve1.State = false;
            }
            if ((valves & 512) != 0)
            {
                TWValve2.State = true;
            }
            else
            {
                TWValve2.State = false;
            }
        }

        /// <summary>
        /// Displays all valves on or off and pump speed
        /// </summary>
        public void Display()
        {
            // Setup speed of pump
            Storyboard rotateStoryboard = (Storyboard)pump.FindResource("spin");
            // The animation speed is PumpSpeed/1000, so 500 spins at half speed and 2000 at double
            // speed. At 0.075 or below (PumpSpeed 75 or less, including zero and negatives) the
            // spin is paused rather than shown crawling. A speed of 76 gives a ratio of 0.076 and
            // spins.
            double ratio = (double)DisplayCard.PumpSpeed / 1000;
            if (DisplayCard.PumpSpeed == 0 || ratio <= .075)
            {
                rotateStoryboard.Pause();
            }
            else
            {
                // Pause, Resume and SetSpeedRatio act on the clock that Begin created in
                // UserControl_Loaded. Resuming first restarts a storyboard that an earlier tick
                // paused.
                rotateStoryboard.Resume();
                rotateStoryboard.SetSpeedRatio(ratio);
            }
            // A negative flow is shown as 0.0. Other values are rounded to one decimal, so 12.345
            // shows as "12.3 ml/min", with the current culture's decimal separator.
            if (DisplayCard.MlMin < 0)
            {
                lblSpeed.Content = "0.0 ml/min";
            }
            else
            {
                lblSpeed.Content = DisplayCard.MlMin.ToString("0.0") + " ml/min";
            }
            // The card's valve bitmask is decoded bit by bit in DisplayInternal.
            DisplayInternal(DisplayCard.Valves());
        }

        /// <summary>
        /// Displays the valves of a protocol step and releases the card
        /// </summary>
        public void Display(Obvavia.LLII_Core.ProtocolStep step)
        {
            // Only the step's valve mask is shown; the pump animation and flow label keep their
            // last values. Stopping the timer and clearing DisplayCard stops later ticks from
            // overwriting the step view and makes every card-writing handler do nothing.
            DisplayInternal(step.ValveState);
            Timer.Stop();
            DisplayCard = null;
        }

        /// <summary>
        /// Connects this user control with a perfusion card
        /// </summary>
        /// <param name="TheCard">The Perfusion Card</param>
        public void Connect2Card(Obvavia.LLII_Core.Card TheCard)
        {
            // `is` is false for null, so the null check adds nothing, and any non-PerfusionCard
            // falls to the else branch. The else branch only stops the timer: a previously
            // connected card, its bindings and the visible pause button stay as they were.
            if (TheCard is PerfusionCard && TheCard != null)
            {
                DisplayCard = (PerfusionCard)TheCard;
                Timer.Start();
                btnPause.Visibility = Visibility.Visible;
                SetBindings();
            }
            else
            {
                Timer.Stop();
            }
        }

        /// <summary>
        /// Gets the card associated with this user control
        /// </summary>
        public Obvavia.LLII_Core.Card Card()
        {
            // Returns null before any successful Connect2Card and after Display(ProtocolStep).
            return DisplayCard;
        }
        #endregion

        #region Turn Wheel Valve
        /// <summary>
        /// On a valve opened method
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="args">Additional commands</param>
        public void TWValveOpened(object sender, Obvavia.LLII_Core.ValveEventArgs args)
        {
            if (DisplayCard != null)
            {
                // Receives 1 or 2, the numbers given to TWValve1 and TWValve2 in the constructor.
                DisplayCard.TWOpen((int)args.Valve);
            }
        }

        /// <summary>
        /// On a valve closed method
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="args">Additional commands</param>
        public void TWValveClosed(object sender, Obvavia.LLII_Core.ValveEventArgs args)
        {
            if (DisplayCard != null)
            {
                DisplayCard.TWClose((int)args.Valve);
            }
        }
        #endregion

        #region Valve
        /// <summary>
        /// Valve closed method
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="args">Additional commands</param>
        public void ValveClosed(object sender, Obvavia.LLII_Core.ValveEventArgs args)
        {
            if (DisplayCard != null)
            {
                // The card's Valve property takes a single number. Closing any regular valve
                // writes 0, and opening one writes its number, so opening valve 3 while 5 is open
                // writes 3 over 5.
                DisplayCard.Valve = 0;
            }
        }

        /// <summary>
        /// Valve opened method
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="args">Additional commands</param>
        public void ValveOpened(object sender, Obvavia.LLII_Core.ValveEventArgs args)
        {
            if (DisplayCard != null)
            {
                DisplayCard.Valve = (int)args.Valve;
            }
        }
        #endregion

        #region Canvas/Control Methods
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Begin creates the running spin clock that Display later pauses, resumes and
            // re-speeds on each tick.
            Storyboard rotateStoryboard = (Storyboard)pump.FindResource("spin");
            rotateStoryboard.Begin();
        }
        #endregion

        #region Pump Methods
        /// <summary>
        /// Mouse up on speed box method, shows a number pad and prompts the user to enter speed
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="e">Additional commands</param>
        private void Label_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The default of 0 is the prompt's value when no card is connected. A negative card
            // value is raised to 0 below, so the prompt never starts below 0.0.
            double curMlMin = 0;

            // Get current flow speed
            if (DisplayCard != null)
            {
                curMlMin = DisplayCard.MlMin;
            }
            if (curMlMin < 0)
            {
                curMlMin = 0;
            }

            // Start input dialog
            var dlgOutput = WindowControl.InputDialog(Application.Current.Resources["UC_PDRO_SetPumpTitle"].ToString(), Application.Current.Resources["UC_PDRO_SetPumpMessage"].ToString(), curMlMin.ToString("0.0"), InputDialog.InputType_t.NUMERIC);
            if (dlgOutput.Item2 == true)
            {
                if (DisplayCard != null)
                {
                    DisplayCard.MlMin = Convert.ToDouble(dlgOutput.Item1);
                    // Setting a flow counts as running the pump, so the button is set to read
                    // Stop. This keeps btnPause_Click's text-based toggle in step.
                    btnPause.Content = Application.Current.Resources["UC_PDRO_Stop"].ToString(); 
                }
            }
        }

        /// <summary>
        /// Begin and pause perfusion
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="e">Additional commands</param>
        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            // Whether the pump counts as running is read from the button's text. If it does not
            // read Stop, the click starts the pump with the saved speed. Otherwise it saves the
            // current speed and sets 0. For example, running at 400, Stop saves 400 and sets 0,
            // then Start restores 400. The label flips even when no card is connected.
            if (!btnPause.Content.ToString().Equals(Application.Current.Resources["UC_PDRO_Stop"].ToString()))
            {
                btnPause.Content = Application.Current.Resources["UC_PDRO_Stop"].ToString();
                if (DisplayCard != null)
                {
                    DisplayCard.PumpSpeed = DisplayCard.PumpSpeedWhenPaused;
                }
            }
            else
            { 
                btnPause.Content = Application.Current.Resources["UC_PDRO_Start"].ToString();
                if (DisplayCard != null)
                {
                    DisplayCard.PumpSpeedWhenPaused = DisplayCard.PumpSpeed;
                    DisplayCard.PumpSpeed = 0;
                }
            }
        }

        /// <summary>
        /// Configure the speed settings
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="e">Additional commands</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens a separate, non-modal speeds window for the same card; DisplayCard is passed
            // even when it is null.
            Windows.WinPerfusionSpeeds win = new Windows.WinPerfusionSpeeds();
            win.Connect2Card(DisplayCard);
            win.Show();
        }
        #endregion

        #region Stored Speeds
        /// <summary>
        /// Store speed 1 button
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="e">Additional commands</param>
        private void btnSS1_Click(object sender, RoutedEventArgs e)
        {
            if (DisplayCard != null)
            {
                // Stored-speed slots are 0-based: btnSS1 uses slot 0 through btnSS4 using slot 3.
                // Applying a speed means the pump runs, so the pause button is set to read Stop.
                DisplayCard.PumpSpeed = DisplayCard.GetStoredSpeed(0);
                btnPause.Content = Application.Current.Resources["UC_PDRO_Stop"].ToString();
            }
        }

        /// <summary>
        /// Store speed 2 button
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="e">Additional commands</param>
        private void btnSS2_Click(object sender, RoutedEventArgs e)
        {
            if (DisplayCard != null)
            {
                DisplayCard.PumpSpeed = DisplayCard.GetStoredSpeed(1);
                btnPause.Content = Application.Current.Resources["UC_PDRO_Stop"].ToString();
            }
        }

        /// <summary>
        /// Store speed 3 button
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="e">Additional commands</param>
        private void btnSS3_Click(object sender, RoutedEventArgs e)
        {
            if (DisplayCard != null)
            {
                DisplayCard.PumpSpeed = DisplayCard.GetStoredSpeed(2);
                btnPause.Content = Application.Current.Resources["UC_PDRO_Stop"].ToString();
            }
        }

        /// <summary>
        /// Store speed 4 button
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="e">Additional commands</param>
        private void btnSS4_Click(object sender, RoutedEventArgs e)
        {
            if (DisplayCard != null)
            {
                DisplayCard.PumpSpeed = DisplayCard.GetStoredSpeed(3);
                btnPause.Content = Application.Current.Resources["UC_PDRO_Stop"].ToString();
            }
        }
        #endregion

        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each rectangle is stretched from its Canvas.Top down to the canvas's set Height. A
            // rectangle at top 40 on a 300-high canvas gets height 260.
            recb1.Height = can.Height - Canvas.GetTop(recb1);
            recb2.Height = can.Height - Canvas.GetTop(recb2);
            recf1.Height = can.Height - Canvas.GetTop(recf1);
            recb3.Height = can.Height - Canvas.GetTop(recb3);
            recb4.Height = can.Height - Canvas.GetTop(recb4);
            recf2.Height = can.Height - Canvas.GetTop(recf2);
            recb5.Height = can.Height - Canvas.GetTop(recb5);
            recb6.Height = can.Height - Canvas.GetTop(recb6);
            recf3.Height = can.Height - Canvas.GetTop(recf3);
        }



        #region Private Member Variables
        /// <summary>
        /// Card associated with this user control
        /// </summary>
        private PerfusionCard DisplayCard;

        /// <summary>
        /// Timer for display updates
        /// </summary>
        private DispatcherTimer Timer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Valve array
        /// </summary>
        private uC_Valve[] m_Valves = null;
        #endregion
    }
}
