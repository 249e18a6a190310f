/*
 * Wraps a perfusion readout. Connect2Card stores the PerfusionFunctions object and hands its card
 * to perfDRO, and Card and StopTick then forward to that readout.
 */
using TelleBex.Backend;
using TelleBex.Converters;
using TelleBex.UI_Classes;
using Obvavia.LLII_Core;
using System.Windows.Controls;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_Perfusion.xaml
    /// </summary>
    public partial class uC_Perfusion : UserControl
    {
        PerfusionFunctions _Functions;

        public uC_Perfusion()
        {
            InitializeComponent();
        }

        public Card Card()
        {
            return perfDRO.Card();
        }

        public void Connect2Card(PerfusionFunctions func)
        {
            _Functions = func;
            // A null func fails here with a NullReferenceException, after _Functions has already
            // been set to null.
            perfDRO.Connect2Card(_Functions.Card());
        }

        public void StopTick(bool stop)
        {
            perfDRO.StopTick(stop);
        }

   



    }
}
