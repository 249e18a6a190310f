/*
 * Edits the description of one StAmp2Card. Connect2Card attaches the card and shows its
 * description. Apply reads the text box through the dispatcher, stores it on the card and returns
 * a header built from the description and the port.
 */
using TelleBex.UI_Classes;
using TelleBex.User_Controls.Misc;
using Obvavia.LLII_Core;
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.User_Controls.Settings
{
    /// <summary>
    /// Interaction logic for uC_StAmp2Card.xaml
    /// </summary>
    public partial class uC_StAmp2Card : UserControl
    {
        /// <summary>
        /// Null until Connect2Card receives a StAmp2Card.
        /// </summary>
        StAmp2Card DisplayCard;

        public uC_StAmp2Card()
        {
            InitializeComponent();
        }
        public void Connect2Card(Card TheCard)
        {
            // Other card types are ignored.
            if (TheCard is StAmp2Card)
            {
                DisplayCard = (StAmp2Card)TheCard;
                DisplayFromCard();
            }
        }
        public Card Card { get { return DisplayCard; } }

        public void DisplayFromCard()
        {
            stbDesc.TextContent = DisplayCard.Description;
        }

        public string Apply()
        {            
            string desc = DisplayCard.Description;
            // Dispatcher.Invoke waits for the read, so desc holds the box's text before it is
            // written to the card.
            Dispatcher.Invoke(() =>
            {
                desc = stbDesc.TextContent;
            });
            DisplayCard.Description = desc;

            return string.Format("{0} ({1})", DisplayCard.Description, DisplayCard.Port);
        }
    }
}
