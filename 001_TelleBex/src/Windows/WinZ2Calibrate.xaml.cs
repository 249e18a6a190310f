using System;
using System.Windows;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;

namespace TelleBex.Windows
{
    /// <summary>
    /// Calibrates the Z of a second generation card: the user focuses, moves the objective a known distance
    /// with the focus control and focuses again; the card's Z is scaled to the distance.
    /// </summary>
    public partial class WinZ2Calibrate : Window
    {
        private Motion2Card DisplayCard;
        private double start, distance;
        private int step = 0;
        private bool _closed;

        public WinZ2Calibrate()
        {
            InitializeComponent();
        }

        public void Connect2Card(Motion2Card TheCard)
        {
            DisplayCard = TheCard;
            Title = WindowHelper.GetTitle("W_ZC_TitleDesc", TheCard);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            switch (step)
            {
                case 0:
                    try
                    {
                        distance = stbDistance.MicronValue;
                    }
                    catch (FormatException)
                    {
                        WindowControl.ErrorMessage(Application.Current.Resources["ErrorValidNumber"].ToString(), Application.Current.Resources["InvalidInput"].ToString());
                        return;
                    }
                    if (distance < 1000)
                    {
                        WindowControl.ErrorMessage(string.Format(Application.Current.Resources["ErrorGreaterThan"].ToString(), UnitConvert.MicronsToUnits(1000)), Application.Current.Resources["InvalidInput"].ToString());
                        return;
                    }
                    stbDistance.Visibility = Visibility.Collapsed;
                    txtInfo.Text = Application.Current.Resources["W_ZC_ObjectiveS1"].ToString();
                    step = 1;
                    break;
                case 1:
                    start = DisplayCard.RawPosition.Z;
                    txtInfo.Text = string.Format(Application.Current.Resources["W_ZC_S2"].ToString(), UnitConvert.MicronsToUnits(distance), Core.MotionUnits());
                    btnNext.Content = Application.Current.Resources["W_ZC_OK"].ToString();
                    step = 2;
                    break;
                case 2:
                    DisplayCard.CalibrateZ(start, DisplayCard.RawPosition.Z, distance);
                    txtInfo.Text = Application.Current.Resources["W_ZC_Successful"].ToString();
                    step = 3;
                    break;
                case 3:
                    this.Close();
                    break;
            }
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
