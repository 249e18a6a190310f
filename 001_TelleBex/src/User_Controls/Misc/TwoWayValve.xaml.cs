using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Obvavia.LLII_Core;

namespace TelleBex.User_Controls.Misc
{
    /// <summary>
    /// A two-way valve of a protocol step: shows which way it lets the flow through (left or right), and asks for
    /// the other way when clicked. Its number is its place among the valves of its panel (the first is valve 0).
    /// </summary>
    public partial class TwoWayValve : UserControl
    {
        private bool m_LeftValve;

        public event EventHandler<ValveEventArgs> ValveChanged;

        public TwoWayValve()
        {
            InitializeComponent();
            LeftValve = false;
        }

        public bool LeftValve
        {
            get { return m_LeftValve; }
            set
            {
                m_LeftValve = value;
                LeftFlowCanvas.Visibility = m_LeftValve ? Visibility.Visible : Visibility.Hidden;
                RightFlowCanvas.Visibility = m_LeftValve ? Visibility.Hidden : Visibility.Visible;
            }
        }

        private void TwoWayValve_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ValveChanged != null)
                ValveChanged(this, new ValveEventArgs() { Valve = (ushort)((Panel)Parent).Children.IndexOf(this), ValveState = !m_LeftValve });
        }
    }
}
