using System.Windows.Input;

using TelleBex.UI_Classes;

namespace TelleBex.User_Controls
{
    public partial class uC_Heater2DRO
    {
        private Heater2Functions _Functions;

        /// <summary>
        /// The menu's functions for the card: a click on the target temperature sets it
        /// </summary>
        public void Connect2Functions(Heater2Functions func)
        {
            if (_Functions == null)
                lblTargetVal.MouseLeftButtonUp += lblTargetVal_MouseLeftButtonUp;
            _Functions = func;
        }

        private void lblTargetVal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Functions.TargetTemperature();
        }
    }
}
