/*
 * Draws a two-way valve that can be clicked open or shut, and reports each click through
 * OpenedClick or ClosedClick with its Valve number. Setting State both stores the flag and
 * redraws, while a click only flips the stored flag. So the closed-valve canvas changes only when
 * an owner sets State.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Obvavia.LLII_Core;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_TWValve.xaml
    /// </summary>
    public partial class uC_TWValve : UserControl
    {
        private bool m_State;
        private ushort m_Valve;
        public event EventHandler<ValveEventArgs> OpenedClick;
        public event EventHandler<ValveEventArgs> ClosedClick;

        public uC_TWValve()
        {
            InitializeComponent();
        }

        public ushort Valve
        {
            get { return m_Valve; }
            set { m_Valve = value; }
        }

        public bool State
        {
            get { return m_State; }
            set
            {
                m_State = value;
                // A hidden canvas shows the valve open; a visible one shows it closed.
                ShowFlowing(m_State);
            }
        }

        public void ShowFlowing(bool flow)
        {
            if (flow)
            {
                ClosedValveCanvas.Visibility = Visibility.Hidden;
            }
            else
            {
                ClosedValveCanvas.Visibility = Visibility.Visible;
            }
        }

        private void clicking_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //These points are taken from inside the valveEllipsis.
            Point clickPoint = Mouse.GetPosition(ValveElc);
            // Counts only releases whose position relative to ValveElc is strictly positive and
            // below ValveElc.Width on both axes.
            if (clickPoint.X > 0 && clickPoint.Y > 0 &&
                 clickPoint.X < ValveElc.Width && clickPoint.Y < ValveElc.Width)
            {
                // The flag flips before the event is raised, so handlers see the new state; no
                // redraw happens here.
                m_State = !m_State;
                if (m_State)
                {
                    if (OpenedClick != null)
                        OpenedClick(this, new ValveEventArgs() { Valve = m_Valve });
                  
                }
                else
                {
                    if (ClosedClick != null)
                        ClosedClick(this, new ValveEventArgs() { Valve = m_Valve });
                   
                }
            }
        }
    }
}
