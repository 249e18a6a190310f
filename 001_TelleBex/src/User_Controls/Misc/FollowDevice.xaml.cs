using System.Windows;
using System.Windows.Controls;

using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;

namespace TelleBex.User_Controls.Misc
{
    /// <summary>
    /// One motion card in the follow window: its description, whether it is the card the others follow,
    /// and whether it follows.
    /// </summary>
    public partial class FollowDevice : UserControl
    {
        private IMotionCard _Card;

        public FollowDevice(IMotionCard card)
        {
            InitializeComponent();

            _Card = card;
            this.DataContext = card;
        }

        private void rbMaster_Checked(object sender, RoutedEventArgs e)
        {
            if (FollowController.FollowMaster != _Card)
            {
                Core.Log("Follow - Master " + _Card.Description);
                FollowController.FollowMaster = _Card;
            }
        }
    }
}
