using Obvavia.LLII_Core;
using System;
using System.Windows;

namespace TelleBex.Windows
{
    /// <summary>
    /// The approach angle of a second generation manipulator: auto, or set by hand
    /// </summary>
    public partial class WinAngle2 : Window
    {
        private bool _closed = false;

        public WinAngle2()
        {
            this.InitializeComponent();
            Core.Log("Angle Window Opened");
        }

        public void Connect2Card(Motion2Card TheCard)
        {
            AngleControl.Card = TheCard;
            AngleControl.Refresh();
            Title = WindowHelper.GetTitle("W_AN_TitleDesc", TheCard);
            Core.Log("Angle Window Connect2Card: " + TheCard.Description);
        }

        /// <summary>
        /// The angle was entered: the window has done its job
        /// </summary>
        private void AngleControl_DataChanged(object sender, EventArgs e)
        {
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            AngleControl.SetAngle();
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
