using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.User_Controls.Settings
{
    /// <summary>
    /// Interaction logic for uC_PPLMapping.xaml
    /// </summary>
    public partial class PPLMapping : UserControl
    {
        /// <summary>
        /// Starts signaled, so the first click passes WaitOne without waiting.
        /// </summary>
        private ManualResetEvent lck = new ManualResetEvent(true);

        /// <summary>
        /// Class constructor
        /// </summary>
        public PPLMapping()
        {
            // Each wheel keeps a fixed color; only its label and rotation change later.
            // RefreshDisplay runs last so the labels match mapping 0 with Z shown.
            InitializeComponent();
            _PPL = 0;
            pplX.Blue();
            pplY.Green();
            pplZ.Red();
            _LabelA = false;
            RefreshDisplay();
        }

        #region Properties
        /// <summary>
        /// PPL property
        /// </summary>
        public Byte PPL
        {
            get
            {
                return _PPL;
            }
            set
            {
                // There is no range check here. Values above 5 match no case in RefreshDisplay, so
                // the wheels keep their previous labels while PPL reports the new value.
                _PPL = value;
                RefreshDisplay();
            }
        }

        /// <summary>
        /// Is the X axis reversed?
        /// </summary>
        public Boolean XReversed
        {
            get
            {
                return _RX;
            }
            set
            {
                _RX = value;
                // Queued on the dispatcher so the setter may be called off the UI thread. Setting
                // IsChecked raises the Checked or Unchecked handler, which turns the wheel and
                // writes the same value to _RX again.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.chkRX.IsChecked = _RX;
                }));
            }
        }

        /// <summary>
        /// Is the Y axis reversed?
        /// </summary>
        public Boolean YReversed
        {
            get
            {
                return _RY;
            }
            set
            {
                _RY = value;
                // Same as XReversed: the checkbox handler turns pplY and rewrites _RY.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.chkRY.IsChecked = _RY;
                }));
            }
        }

        /// <summary>
        /// Is the Z axis reversed?
        /// </summary>
        public Boolean ZReversed
        {
            get
            {
                return _RZ;
            }
            set
            {
                _RZ = value;
                // Same as XReversed: the checkbox handler turns pplZ and rewrites _RZ.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.chkRZ.IsChecked = _RZ;
                }));
            }
        }

        /// <summary>
        /// A label
        /// </summary>
        public Boolean LabelA
        {
            get
            {
                return _LabelA;
            }
            set
            {
                // Reapplies the current mapping so whichever wheel carries the fourth label
                // switches between Z and A at once.
                _LabelA = value;
                RefreshDisplay();
            }
        }
        #endregion

        #region Buttons
        /// <summary>
        /// On Next pressed
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="e">Additional commands</param>
        private void btnPPLNext_Click(object sender, RoutedEventArgs e)
        {
            lck.WaitOne();

            // Cycles forward through 0 to 5, with 5 wrapping to 0.
            _PPL++;
            if (_PPL > 5)
            {
                _PPL = 0;
            }
            RefreshDisplay();

            lck.Set();
        }

        /// <summary>
        /// On Back pressed
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="e">Additional commands</param>
        private void btnPPLBack_Click(object sender, RoutedEventArgs e)
        {
            lck.WaitOne();

            // _PPL is a Byte, so decrementing 0 would give 255; wrap to 5 instead.
            if (_PPL == 0)
            {
                _PPL = 5;
            }
            else
            {
                _PPL--;
            }
            RefreshDisplay();

            lck.Set();
        }
        #endregion

        #region RX/Y/Z
        /// <summary>
        /// RX checked
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="e">Additional commands</param>
        private void cbxRX_Checked(object sender, RoutedEventArgs e)
        {
            // Sets the field rather than XReversed, so no further dispatcher update is queued.
            pplX.CCW();
            _RX = true;
        }
        /// <summary>
        /// RX unchecked
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="e">Additional commands</param>
        private void cbxRX_Unchecked(object sender, RoutedEventArgs e)
        {
            pplX.CW();
            _RX = false;
        }

        /// <summary>
        /// RY checked
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="e">Additional commands</param>
        private void cbxRY_Checked(object sender, RoutedEventArgs e)
        {
            pplY.CCW();
            _RY = true;
        }
        /// <summary>
        /// RY unchecked
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="e">Additional commands</param>
        private void cbxRY_Unchecked(object sender, RoutedEventArgs e)
        {
            pplY.CW();
            _RY = false;
        }


        /// <summary>
        /// RZ checked
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="e">Additional commands</param>
        private void cbxRZ_Checked(object sender, RoutedEventArgs e)
        {
            pplZ.CCW();
            _RZ = true;
        }
        /// <summary>
        /// RZ unchecked
        /// </summary>
        /// <param name="sender">Object that sent the command</param>
        /// <param name="e">Additional commands</param>
        private void cbxRZ_Unchecked(object sender, RoutedEventArgs e)
        {
            pplZ.CW();
            _RZ = false;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Determines which label to display. Z vs. A
        /// </summary>
        /// <param name="ppl">PPL wheel to set</param>
        private void ZorA(uC_PPLWheel ppl)
        {
            // The wheel passed in shows A when LabelA is set, otherwise Z.
            if (_LabelA)
            {
                ppl.A();
            }
            else
            {
                ppl.Z();
            }
        }

        /// <summary>
        /// Refreshes the display of the wheels according to the PPL state
        /// </summary>
        private void RefreshDisplay()
        {
            // The six cases are the six orderings of X, Y and the Z/A label over wheels pplX, pplY
            // and pplZ. For example, 3 gives pplX = Y, pplY = Z/A and pplZ = X. Values outside 0
            // to 5 change nothing.
            switch (_PPL)
            {
                case 0: pplX.X(); pplY.Y(); ZorA(pplZ); break;
                case 1: pplX.X(); ZorA(pplY); pplZ.Y(); break;
                case 2: pplX.Y(); pplY.X(); ZorA(pplZ); break;
                case 3: pplX.Y(); ZorA(pplY); pplZ.X(); break;
                case 4: ZorA(pplX); pplY.X(); pplZ.Y(); break;
                case 5: ZorA(pplX); pplY.Y(); pplZ.X(); break;
            }
        }
        #endregion

        #region Private Member Variables
        /// <summary>
        /// Holds the current PPL mapping
        /// </summary>
        private Byte _PPL;

        /// <summary>
        /// Holds RX settings
        /// </summary>
        private Boolean _RX;

        /// <summary>
        /// Holds RY settings
        /// </summary>
        private Boolean _RY;

        /// <summary>
        /// Holds RZ settings
        /// </summary>
        private Boolean _RZ;

        /// <summary>
        /// Flag for displaying either Z or A
        /// </summary>
        private Boolean _LabelA;
        #endregion
    }
}
