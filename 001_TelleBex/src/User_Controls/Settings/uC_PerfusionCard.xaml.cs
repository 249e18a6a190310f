/*
 * Edits one PerfusionCard. Connect2Card attaches a card and fills the controls from it. Apply
 * reads the controls back through the dispatcher, writes the values to the card while its ticking
 * is paused, and returns text for the tab header. Low is shown scaled by 0.012 and stored
 * unscaled, pipe is shown as a zero-based index, and banks is shown as an index over 1, 2 and 4.
 */
using TelleBex.UI_Classes;
using TelleBex.User_Controls.Misc;
using Obvavia.LLII_Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.User_Controls.Settings
{
    /// <summary>
    /// Interaction logic for uC_PerfusionCard.xaml
    /// </summary>
    public partial class uC_PerfusionCard : UserControl
    {
        /// <summary>
        /// Null until Connect2Card receives a PerfusionCard; DisplayFromCard and Apply both
        /// dereference it.
        /// </summary>
        private PerfusionCard DisplayCard;

        public uC_PerfusionCard()
        {
            InitializeComponent();
        }
        public void Connect2Card(Card TheCard)
        {
            // Other card types are ignored and leave any previously attached card in place.
            if (TheCard is PerfusionCard)
            {
                DisplayCard = (PerfusionCard)TheCard;
                DisplayFromCard();
            }
        }
        public Card Card { get { return DisplayCard; } }

        public void DisplayFromCard()
        {
            stbDesc.TextContent = DisplayCard.Description;
            // Shows the stored value times 0.012, so a Low of 750 shows as 9.
            stbLow.TextContent = (DisplayCard.Low * 0.012).ToString();

            // Pipe Selections
            cmbPipe.SelectedIndex = DisplayCard.Pipe - 1;

            // Bank counts other than 1, 2 and 4 leave the current selection unchanged.
            switch (DisplayCard.Banks)
            {
                case 1: cmbBanks.SelectedIndex = 0; break;
                case 2: cmbBanks.SelectedIndex = 1; break;
                case 4: cmbBanks.SelectedIndex = 2; break;
            }
        }

        public void Defaults()
        {
            cmbPipe.SelectedIndex = 0;
            cmbBanks.SelectedIndex = 0;
            // The default "9" is stored as 750 when Apply runs.
            stbLow.TextContent = "9";
        }
        public string Apply()
        {
            // Ticking is paused before the reads and writes, and the finally block resumes it even
            // if reading the controls throws.
            DisplayCard.PauseTick(true);
            try
            {

            // The card's current values are the starting point, so a bank index outside 0 to 2
            // keeps the card's bank count.
            string desc = DisplayCard.Description;
            ushort low = DisplayCard.Low;
            byte pipe = DisplayCard.Pipe;
            ushort banks = DisplayCard.Banks;

            Dispatcher.Invoke(() =>
            {
                desc = stbDesc.TextContent;
                // This is the inverse of the display scaling: 9 / 0.012 rounds to 750. Text that
                // is not a number, or a result outside 0 to 65535, throws before anything is
                // written to the card.
                low = Convert.ToUInt16(Convert.ToDouble(stbLow.TextContent) / 0.012);
                pipe = (byte)(cmbPipe.SelectedIndex + 1);

                switch (cmbBanks.SelectedIndex)
                {
                    case 0: banks = 1; break;
                    case 1: banks = 2; break;
                    case 2: banks = 4; break;
                }
            });

            DisplayCard.Description = desc;
            DisplayCard.Low = low;
            DisplayCard.Pipe = pipe;
            DisplayCard.Banks = banks;
            }
            finally
            {
                DisplayCard.PauseTick(false);
            }
            // Returns the tab header as "description (port)".
            return string.Format("{0} ({1})", DisplayCard.Description, DisplayCard.Port);
        }
    }
}
