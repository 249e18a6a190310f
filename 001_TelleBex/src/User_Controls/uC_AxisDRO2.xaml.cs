/*
 * A WPF control that shows one Motion2Card, held in the Card dependency property, and acts on it.
 * Its buttons zero one axis or every axis, toggle axis locks, set SauronPositon to 1, 2 or 3, and
 * make the card the follow master. The units come from Core and the zero-button visibility from
 * the MotionZero setting, and both are kept in the control's resources.
 */
using Obvavia.LLII_Core;
using TelleBex.Backend;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.User_Controls
{
    using Util = Obvavia.LLII_Core.Util; // Util.FollowController

    /// <summary>
    /// Interaction logic for uC_DRO2.xaml
    /// </summary>
    public partial class uC_DRO2 : UserControl
    {

        /// <summary>
        /// The default Motion2Card is created once, when the property is registered. As with any
        /// WPF metadata default, every instance whose Card has not been set shares that object
        /// until Connect2Card or a binding replaces it.
        /// </summary>
        public static readonly DependencyProperty CardProperty = DependencyProperty.Register(nameof(Card), typeof(Obvavia.LLII_Core.Motion2Card), typeof(uC_DRO2),
    new UIPropertyMetadata(new Obvavia.LLII_Core.Motion2Card()));





        public uC_DRO2()
        {
            InitializeComponent();
            Core.MUnits_Changed += Core_MUnits_Changed;
            // These calls are needed because the two events only report later changes. Without
            // them, the units and button resources stay unset until the first event fires.
            SetUnits();
            UpdateButtonVisibility();
            LL2Control.Settings.PropertyChanged += Settings_PropertyChanged;
        }

        private void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(LL2Settings.MotionZero)))
            {
                UpdateButtonVisibility();
            }
        }

        private void UpdateButtonVisibility()
        {
            if (LL2Control.Settings.MotionZero)
            {
                SetButtonVisibility(Visibility.Visible);
            }
            else
            {
                SetButtonVisibility(Visibility.Collapsed);
            }
        }

        private void SetButtonVisibility(Visibility visible)
        {
            // The resource entry and the zBtns column width change together. With MotionZero off
            // the column is 0 pixels, so the hidden buttons take no space; with it on the column
            // is 120 pixels.
            this.Resources["buttonVisibility"] =  visible;

            if(visible == Visibility.Visible)
                zBtns.Width = new GridLength(120, GridUnitType.Pixel);
            else
                zBtns.Width = new GridLength(0, GridUnitType.Pixel);
        }


        private void Core_MUnits_Changed(object sender, EventArgs e)
        {
            // BeginInvoke queues SetUnits on the control's dispatcher and returns without waiting.
            // The resource is therefore written on the control's thread, whichever thread raises
            // the event.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SetUnits();
            }));
        }

        private void SetUnits()
        {
            this.Resources["units"] = Core.MotionUnits();
        }

        public void Connect2Card(Motion2Card card)
        {
            Card = card;
        }

        public Obvavia.LLII_Core.Motion2Card Card
        {
            get { return (Obvavia.LLII_Core.Motion2Card)GetValue(CardProperty); }
            set { SetValue(CardProperty, value); }
        }


        private void AxisX_ButtonClicked(object sender, RoutedEventArgs e)
        {
            Card.PositionX = 0;
        }

        private void AxisY_ButtonClicked(object sender, RoutedEventArgs e)
        {
            Card.PositionY = 0;
        }

        private void AxisZ_ButtonClicked(object sender, RoutedEventArgs e)
        {
            Card.PositionZ = 0;
        }

        private void AxisA_ButtonClicked(object sender, RoutedEventArgs e)
        {
            Card.PositionA = 0;
        }

        private void AxisC_ButtonClicked(object sender, RoutedEventArgs e)
        {
            Card.PositionC = 0;
        }

        private void btnZeroAll_Click(object sender, RoutedEventArgs e)
        {
            Card.ZeroAllAxis();
        }

        private void btnMaster_Click(object sender, RoutedEventArgs e)
        {
            // This stores the card held right now. If Card is replaced later, the follow master
            // does not change until this button is clicked again.
            Util.FollowController.FollowMaster = Card;
        }

        private void AxisX_LockClicked(object sender, System.EventArgs e)
        {
            Card.PPLXLocked = !Card.PPLXLocked;
        }

        private void AxisY_LockClicked(object sender, EventArgs e)
        {
            Card.PPLYLocked = !Card.PPLYLocked;
        }

        private void AxisZ_LockClicked(object sender, EventArgs e)
        {
            Card.PPLZLocked = !Card.PPLZLocked;
        }

        private void AxisC_LockClicked(object sender, EventArgs e)
        {
            Card.PPLCLocked = !Card.PPLCLocked;
        }

        private void BtnSauron1_Click(object sender, RoutedEventArgs e)
        {
            Card.SauronPositon = 1;
        }

        private void BtnSauron2_Click(object sender, RoutedEventArgs e)
        {
            Card.SauronPositon = 2;
        }

        private void BtnSauron3_Click(object sender, RoutedEventArgs e)
        {
            Card.SauronPositon = 3;
        }
    }
}
