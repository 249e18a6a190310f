/*
 * Lets the user zero a MotionCard's axis positions, one axis at a time or all together, and keeps
 * two entries of the control's resource dictionary current. The "units" entry comes from
 * Core.MotionUnits() and the "buttonVisibility" entry follows Settings.MotionZero. Both are set
 * once in the constructor and again whenever Core.MUnits_Changed or a MotionZero property change
 * fires. The card is held in the Card dependency property, which Connect2Card replaces.
 */
using Obvavia.LLII_Core;
using System.Windows;
using System.Windows.Controls;


namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_DRO.xaml
    /// </summary>
    public partial class uC_DRO : UserControl
    {
        public static readonly DependencyProperty CardProperty =
            DependencyProperty.Register("Card", typeof(MotionCard), typeof(uC_DRO), new UIPropertyMetadata(new MotionCard()));
        public MotionCard Card
        {
            get { return (MotionCard)GetValue(CardProperty); }
            set { SetValue(CardProperty, value); }
        }

        public uC_DRO()
        {
            InitializeComponent();
            // The handler only refreshes the units resource, so the initial SetUnits call below is
            // still needed to fill it before any change event arrives.
            Core.MUnits_Changed += Core_MUnits_Changed;
           
            SetUnits();            
            UpdateButtonVisibility();

            // Subscribed after UpdateButtonVisibility has already applied the current MotionZero
            // value, so the handler only has to follow later changes.
            TelleBex.Backend.LL2Control.Settings.PropertyChanged += Settings_PropertyChanged;            
        }

        private void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only MotionZero is acted on; every other setting change is ignored here.
            if (e.PropertyName.Equals("MotionZero"))
                UpdateButtonVisibility();
        }

        private void UpdateButtonVisibility()
        {            
            if (TelleBex.Backend.LL2Control.Settings.MotionZero)
                SetButtonVisibility(Visibility.Visible);
            else
                SetButtonVisibility(Visibility.Collapsed);
        }

        private void SetButtonVisibility(Visibility visible)
        {
            // Besides the resource, the zBtns column is resized (120 pixels shown, 0 hidden), so
            // the buttons' column takes no space when zeroing is turned off.
            this.Resources["buttonVisibility"] = visible;
            if (visible == Visibility.Visible)
                zBtns.Width = new GridLength(120, GridUnitType.Pixel); 
            else
                zBtns.Width = new GridLength(0, GridUnitType.Pixel);
        }


        private void Core_MUnits_Changed(object sender, System.EventArgs e)
        {
            // BeginInvoke queues SetUnits on this control's dispatcher, so the resource is written
            // on the UI thread whichever thread raises the event.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                SetUnits();
            }));
        }

        private void SetUnits()
        {
            this.Resources["units"] = Core.MotionUnits();
        }

        /// <summary>
        /// Pause / resume the timer for this card.
        /// </summary>
        public void StopTick(bool stop)
        {
            // Forwards to whatever card Card holds at call time, so a card set later by
            // Connect2Card is the one paused.
            Card.PauseTick(stop);
        }

        public void Connect2Card(MotionCard card)
        {
            Card = card;
        }



        private void AxisX_ButtonClicked(object sender, RoutedEventArgs e)
        {
            // Each axis button writes 0.0 straight into the matching position property of the
            // current card.
            Card.PositionX = 0.0;
        }

        private void AxisY_ButtonClicked(object sender, RoutedEventArgs e)
        {
            Card.PositionY = 0.0;
        }

        private void AxisZ_ButtonClicked(object sender, RoutedEventArgs e)
        {
            Card.PositionZ = 0.0;
        }

        private void AxisA_ButtonClicked(object sender, RoutedEventArgs e)
        {
            Card.PositionA = 0.0;
        }

        private void AxisC_ButtonClicked(object sender, RoutedEventArgs e)
        {
            Card.PositionC = 0.0;
        }

        private void btnZeroAll_Click(object sender, RoutedEventArgs e)
        {
            // Zeroes every axis through the card's own method instead of setting each position
            // here.
            Card.ZeroAllAxis();
        }
    }   // end class

}
