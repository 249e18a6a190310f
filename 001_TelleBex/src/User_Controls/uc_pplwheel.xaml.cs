/*
 * Draws a wheel indicator whose direction arrows, axis letter and centre colour are set by
 * separate method calls. CW and CCW each show the line and one arrow while hiding the other arrow,
 * and NA hides all three. The letter methods change only the label. The colour methods swap the
 * inner fill for a brush taken from the control's resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_PPLWheel.xaml
    /// </summary>
    public partial class uC_PPLWheel : UserControl
    {
        public uC_PPLWheel()
        {
            InitializeComponent();
        }

        public void CW()
        {
            pthLine.Visibility = Visibility.Visible;
            plyCW.Visibility = Visibility.Visible;
            // Hidden rather than Collapsed keeps the arrow's layout space, so switching direction
            // does not shift the other elements.
            plyCCW.Visibility = Visibility.Hidden;
        }
        public void CCW() 
        {
            pthLine.Visibility = Visibility.Visible;
            plyCW.Visibility = Visibility.Hidden;
            plyCCW.Visibility = Visibility.Visible;
        }

        public void NA()
        {
            pthLine.Visibility = Visibility.Hidden;
            plyCW.Visibility = Visibility.Hidden;
            plyCCW.Visibility = Visibility.Hidden;
        }

        public void X() { lblAxis.Content = "X"; }
        public void Y() { lblAxis.Content = "Y"; }
        public void Z() { lblAxis.Content = "Z"; }
        public void A() { lblAxis.Content = "A"; }

        public void Red()
        {
            inner.Fill = (RadialGradientBrush)Resources["Red"];
        }

        public void Blue()
        {
            inner.Fill = (RadialGradientBrush)Resources["Blue"];
        }
        public void Green()
        {
            inner.Fill = (RadialGradientBrush)Resources["Green"];
        }
    }
}
