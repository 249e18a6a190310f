/*
 * Hosts the heater button panel and the heater readout, and Connect wires both to a single
 * Heater2Functions instance.
 */
using System.Windows;
using System.Windows.Controls;
using TelleBex.UI_Classes;
using Obvavia.LLII_Core;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_Heater2.xaml
    /// </summary>
    public partial class uC_Heater2 : UserControl
    {
        private Heater2Functions? _Functions = null;

        public uC_Heater2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null argument throws before any state changes. The readout receives both the card and
        /// the functions object.
        /// </summary>
        public void Connect(Heater2Functions func)
        {
            if(func is null)
            { throw new System.ArgumentNullException("Heater2Functions cannot be null"); }

            _Functions = func;

            this.H2Buttons.Connect(_Functions);

            mainHeaterDro.Connect2Card(_Functions.GetCard());
            mainHeaterDro.Connect2Functions(_Functions);
        }

        /// <summary>
        /// Returns the card of the connected functions object.
        /// </summary>
        public Card Card() => _Functions.GetCard();
    }
}
