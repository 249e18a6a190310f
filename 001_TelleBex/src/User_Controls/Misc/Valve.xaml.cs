using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Obvavia.LLII_Core;

namespace TelleBex.User_Controls.Misc
{
    /// <summary>
    /// A valve of a protocol step: shows whether it is open, and asks for it to be opened when clicked.
    /// Its number is its place among the valves of its panel (the first is valve 0).
    /// </summary>
    public partial class Valve : UserControl
    {
        private bool m_ValveOpen;

        public event EventHandler<ValveEventArgs> ValveChanged;

        public Valve()
        {
            InitializeComponent();
            ValveOpen = false;
        }

        public bool ValveOpen
        {
            get { return m_ValveOpen; }
            set
            {
                m_ValveOpen = value;
                ClosedValveCanvas.Visibility = m_ValveOpen ? Visibility.Hidden : Visibility.Visible;
            }
        }

        private void Valve_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ValveChanged != null)
                ValveChanged(this, new ValveEventArgs() { Valve = (ushort)((Panel)Parent).Children.IndexOf(this), ValveState = true });
        }
    }
}
