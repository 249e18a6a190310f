/*
 * Shows ten valve indicators whose colours come from the bits of a 16-bit ValveState value.
 * Setting ValveState, in code or through a binding, fires a property-changed callback that calls
 * Display. Display paints each indicator with the GreenFill brush when its bit is set and with
 * RedFill when it is clear. Bits 0 to 7 drive v1 to v8, bits 8 and 9 drive tw1 and tw2, and bits
 * 10 to 15 have no indicator. Clicking v1 writes a new ValveState, so it repaints through the same
 * callback.
 */
using TelleBex.Converters;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_MiniValves.xaml
    /// </summary>
    public partial class uC_MiniValves : UserControl
    {
        /// <summary>
        /// Registered under the name ValveState so that the wrapper property and XAML bindings
        /// reach the same value. WPF runs OnCurrentReadingChanged only when the stored value
        /// actually changes, so assigning an equal value does not repaint.
        /// </summary>
        public static readonly DependencyProperty ValveProperty =
        DependencyProperty.Register("ValveState", typeof(ushort), typeof(uC_MiniValves),
        new PropertyMetadata((ushort)0, OnCurrentReadingChanged));

        public static readonly DependencyProperty BanksProperty =
            DependencyProperty.Register("Banks", typeof(byte), typeof(uC_MiniValves), new PropertyMetadata((byte)1));

        public uC_MiniValves()
        {
            InitializeComponent();
        }

        public void Display()
        {

            // Each test isolates one bit. For example, ValveState 0x0105 leaves v1, v3 and tw1
            // green and every other indicator red.
            if ((ValveState & 0x0001) != 0)
            {
                v1.Fill = (Brush)Resources["GreenFill"];
            }
            else
            {
                v1.Fill = (Brush)Resources["RedFill"];
            }

            if ((ValveState & 0x0002) != 0)
            {
                v2.Fill = (Brush)Resources["GreenFill"];
            }
            else
            {
                v2.Fill = (Brush)Resources["RedFill"];
            }

            if ((ValveState & 0x0004) != 0)
            {
                v3.Fill = (Brush)Resources["GreenFill"];
            }
            else
            {
                v3.Fill = (Brush)Resources["RedFill"];
            }

            if ((ValveState & 0x0008) != 0)
            {
                v4.Fill = (Brush)Resources["GreenFill"];
            }
            else
            {
                v4.Fill = (Brush)Resources["RedFill"];
            }

            if ((ValveState & 0x0010) != 0)
            {
                v5.Fill = (Brush)Resources["GreenFill"];
            }
            else
            {
                v5.Fill = (Brush)Resources["RedFill"];
            }

            if ((ValveState & 0x0020) != 0)
            {
                v6.Fill = (Brush)Resources["GreenFill"];
            }
            else
            {
                v6.Fill = (Brush)Resources["RedFill"];
            }

            if ((ValveState & 0x0040) != 0)
            {
                v7.Fill = (Brush)Resources["GreenFill"];
            }
            else
            {
                v7.Fill = (Brush)Resources["RedFill"];
            }

            if ((ValveState & 0x0080) != 0)
            {
                v8.Fill = (Brush)Resources["GreenFill"];
            }
            else
            {
                v8.Fill = (Brush)Resources["RedFill"];
            }

            if ((ValveState & 0x0100) != 0)
            {
                tw1.Fill = (Brush)Resources["GreenFill"];
            }
            else
            {
                tw1.Fill = (Brush)Resources["RedFill"];
            }

            if ((ValveState & 0x0200) != 0)
            {
                tw2.Fill = (Brush)Resources["GreenFill"];
            }
            else
            {
                tw2.Fill = (Brush)Resources["RedFill"];
            }


        }
        
        /// <summary>
        /// Casts the changed object back to this control and repaints it from its new ValveState.
        /// </summary>
        public static void OnCurrentReadingChanged(DependencyObject doj, DependencyPropertyChangedEventArgs dp)
        {
            (doj as uC_MiniValves).Display();
        }


        public ushort ValveState
        {
            get { return (ushort)GetValue(ValveProperty); }
            set { SetValue(ValveProperty, value); }
        }

        public byte Banks
        {
            get { return (byte)GetValue(BanksProperty); }
            set { SetValue(BanksProperty, value); }
        }

        public void SelectValve(int i)
        {

        }

        /// <summary>
        /// Replaces the whole state with 1, so after the click only v1 is green and the other nine
        /// indicators are red. A second click changes nothing, because the value is already 1 and
        /// the callback does not fire.
        /// </summary>
        private void v1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ValveState = 1;
        }
    }
}
