/*
 * Creeps Z by a signed distance on either a first or a second generation motion card, set by one
 * of the two Connect2Card overloads; each overload clears the other card field, so at most one
 * card is set. The Creep button reads the distance and starts the creep on whichever card is set,
 * and the Stop button stops it. WindowClosed reports whether the Closed event has fired.
 */
using Obvavia.LLII_Core;
using System;
using System.Windows;

namespace TelleBex.Windows
{
    /// <summary>
    /// Creeps Z by a distance (its sign is the direction) at the speed of the slider; the slider changes the speed
    /// of a second generation card's creep as it goes.
    /// </summary>
    public partial class WinCreeperSlide : Window
    {
        private MotionCard DisplayCard;
        private Motion2Card DisplayCard2;
        private bool _closed = false;

        public WinCreeperSlide()
        {
            this.InitializeComponent();
            Core.Log("Creeper Window Opened");
        }

        public void Connect2Card(MotionCard TheCard)
        {
            DisplayCard = TheCard;
            DisplayCard2 = null;
            Title = WindowHelper.GetTitle("W_CR_TitleDesc", TheCard);
            Core.Log("Creeper Window Connect2Card: " + TheCard.Description);
        }

        public void Connect2Card(Motion2Card TheCard)
        {
            DisplayCard = null;
            DisplayCard2 = TheCard;
            Title = WindowHelper.GetTitle("W_CR_TitleDesc", TheCard);
            Core.Log("Creeper Window Connect2Card: " + TheCard.Description);
        }

        private void btnCreep_Click(object sender, RoutedEventArgs e)
        {
            double distance;
            // A FormatException from MicronValue means the box did not hold a number: an error
            // message is shown and nothing is sent to a card.
            try
            {
                distance = stbDistance.MicronValue;
            }
            catch (FormatException)
            {
                WindowControl.ErrorMessage(Application.Current.Resources["ErrorValidNumber"].ToString(), Application.Current.Resources["InvalidInput"].ToString());
                return;
            }

            Core.Log("Creeper Window Creep " + distance);
            // A first generation card takes distance and speed as two commands, and the speed's
            // sign comes from the distance: a distance of -50 with the slider at 10 sends speed
            // -10. A second generation card takes both in one Creep call with the slider's
            // unsigned value.
            if (DisplayCard != null)
            {
                DisplayCard.CreepDistance(distance);
                DisplayCard.CreepSpeed(Math.Sign(distance) * sldSpeed.Value);
            }
            else if (DisplayCard2 != null)
            {
                DisplayCard2.Creep(2, distance, sldSpeed.Value);
            }
        }

        private void sldSpeed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only a second generation card follows the slider; a first generation card keeps the
            // speed sent with its last creep.
            if (DisplayCard2 != null)
                DisplayCard2.CreepSpeed(e.NewValue);
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("Creeper Window Stop");
            if (DisplayCard != null)
                DisplayCard.Stop();
            else if (DisplayCard2 != null)
                DisplayCard2.Stop();
        }

        public bool WindowClosed()
        {
            return _closed;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _closed = true;
        }
    }
}
