using System;
using System.Windows;
using System.Windows.Controls;

using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using TelleBex.UI_Classes;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for UC_Heater.xaml
    /// </summary>
    public partial class uC_Heater : UserControl
    {
        private HeaterFunctions _Functions;

        public uC_Heater()
        {
            InitializeComponent();
        }

        #region Handling Connecting up with Heater

        /// <summary>
        /// At this point connecting the buttons to the correct functions
        /// in the Heater
        /// </summary>
        public void Connect(HeaterFunctions func)
        {
            // Failing fast here means Card() and the child controls never receive a null
            // HeaterFunctions.
            if (func == null)
            {
                throw new ArgumentNullException("HeaterFunctions cannot be null");
            }

            //Need to store the Functions
            _Functions = func;

            //Pass in to the right user controls
            this.H1Buttons.Connect(_Functions);
            // The DRO only binds if GetCard returns a HeaterCard and ignores any other card.
            mainHeaterDro.Connect2Card(_Functions.GetCard());
        }

        /// <summary>
        /// Pause / allow the screen to update based on conditions
        /// set
        /// </summary>
        public void StopTick(bool stop)
        {
            mainHeaterDro.StopTick(stop);
        }
        #endregion

        /// <summary>
        /// Return for management reasons
        /// </summary>
        /// <returns></returns>
        public Card Card()
        {
            // Throws NullReferenceException if called before Connect.
            return _Functions.GetCard();
        }
    }
}
