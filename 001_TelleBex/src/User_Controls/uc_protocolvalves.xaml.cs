/*
 * Presents eight valves and two two-way valves driven by the bits of a 16-bit ValveState, where
 * bits 0 to 7 are valve1 to valve8 and bits 8 and 9 are twoWay1 and twoWay2. Valve events from the
 * child controls compute a new mask, write it to ValveState and call RefreshValveState. Because
 * ValveState binds two-way by default, each such write also flows back to a bound source. Outside
 * changes reach the children through ValveStateChanged, which calls the same refresh.
 */
using TelleBex.Backend;
using TelleBex.User_Controls.Misc;
using Obvavia.LLII_Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_ProtocolValves.xaml
    /// </summary>
    public partial class uC_ProtocolValves : UserControl
    {
        public static readonly DependencyProperty BanksProperty =
        DependencyProperty.Register("Banks", typeof(byte), typeof(uC_ProtocolValves),
        new FrameworkPropertyMetadata((byte)1, FrameworkPropertyMetadataOptions.None, BanksChanged));
        
        public static readonly DependencyProperty ValveStateProperty =
        DependencyProperty.Register("ValveState", typeof(ushort), typeof(uC_ProtocolValves),
        new FrameworkPropertyMetadata((ushort)0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValveStateChanged));

        public uC_ProtocolValves()
        {
            InitializeComponent();
        }

        public byte Banks
        {
            get { return (byte)GetValue(BanksProperty); }
            set { SetValue(BanksProperty, value); }
        }

        public ushort ValveState
        {
            get { return (ushort)GetValue(ValveStateProperty); }
            set { SetValue(ValveStateProperty, value); }
        }

        static private void ValveStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as uC_ProtocolValves).RefreshValveState();
        }
        static private void BanksChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void ValveChanged(object sender, ValveEventArgs e)
        {

            // Keeps only the two-way bits (0x300) and clears all eight valve bits, so a valve
            // event replaces the previous selection.
            ushort mask = (ushort)((ushort)ValveState & (ushort)0x300);
            ushort valve = (ushort)e.Valve;

            if (Banks == 1)
            {
                // With one bank, only the chosen valve opens. Index 3 sets bit 3 (0x08), which
                // valve4 shows.
                mask = (ushort)(mask | (ushort)(1 << valve));
            }
            else if (Banks == 2)
            {
                // With two banks, the index is reduced modulo 4 and both matching positions open.
                // Index 5 becomes 1 and sets bits 1 and 5 (0x22).
                valve = (ushort)(valve % 4);
                mask = (ushort)(mask | (ushort)(1 << (valve)));
                mask = (ushort)(mask | (ushort)(1 << (valve + 4)));
            }
            else if (Banks == 4)
            {
                // With four banks, even indexes open bits 0, 2, 4 and 6 (0x55) and odd indexes
                // open bits 1, 3, 5 and 7 (0xAA). For any other Banks value, all eight valves
                // close.
                if ((valve % 2) == 0)
                {
                    mask = (ushort)(mask | (ushort)(0x0055));
                }
                else
                {
                    mask = (ushort)(mask | (ushort)(0x00AA));
                }
            }

            ValveState = mask;
            RefreshValveState();

        }
        private void TwoWayValveChanged(object sender, ValveEventArgs e)
        {
            ushort changedValveState = ValveState;

            ushort whichValve = (ushort)e.Valve;

            // Clears, then optionally sets, the bit at e.Valve and leaves every other bit as it
            // was. For example, e.Valve 8 with ValveState true sets 0x100.
            changedValveState = (ushort)(changedValveState & (ushort)~(1 << whichValve));

            if (e.ValveState == true)
                changedValveState = (ushort)(changedValveState | (ushort)(1 << whichValve));

            ValveState = changedValveState;

            this.RefreshValveState();

        }

        public void RefreshValveState()
        {

            // Queued through the dispatcher so callers on any thread can use it. ValveState is
            // read inside the action on the control's thread, so the children get the value
            // current when the action runs.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                ushort vs = ValveState;

                valve1.ValveOpen = ((ushort)vs & (ushort)0x0001) != 0;
                valve2.ValveOpen = ((ushort)vs & (ushort)0x0002) != 0;
                valve3.ValveOpen = ((ushort)vs & (ushort)0x0004) != 0;
                valve4.ValveOpen = ((ushort)vs & (ushort)0x0008) != 0;
                valve5.ValveOpen = ((ushort)vs & (ushort)0x0010) != 0;
                valve6.ValveOpen = ((ushort)vs & (ushort)0x0020) != 0;
                valve7.ValveOpen = ((ushort)vs & (ushort)0x0040) != 0;
                valve8.ValveOpen = ((ushort)vs & (ushort)0x0080) != 0;
                twoWay1.LeftValve = ((ushort)vs & (ushort)0x0100) != 0;
                twoWay2.LeftValve = ((ushort)vs & (ushort)0x0200) != 0;
            }));
        }
    }
}
