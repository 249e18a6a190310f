/*
 * Code-behind for the heater toolbar. Each button logs its name and forwards to the
 * HeaterFunctions given by Connect, and Settings opens the shared settings window at this card.
 * Connect must run before any button is clicked, because the handlers use _Functions. A
 * target-temperature control inside a popup is refreshed whenever the popup opens, and the popup
 * closes once a new target is set.
 */
using TelleBex.UI_Classes;
using Obvavia.LLII_Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// The toolbar of a first-generation heater card: its target temperature, graph, gains, export and settings.
    /// </summary>
    public partial class H1Buttons : UserControl
    {
        private HeaterFunctions _Functions;

        public H1Buttons()
        {
            InitializeComponent();
            // Subscribed in the constructor, so any target change closes the popup whether or not
            // Connect has run yet.
            targetTemperature.TargetTemperatureChanged += targetTemperature_TargetTemperatureChanged;
        }

        public void Connect(HeaterFunctions func)
        {
            if (func == null)
            {
                throw new ArgumentNullException("HeaterFunctions cannot be null");
            }
            _Functions = func;

            // Binds the target-temperature control to the same card the buttons act on.
            targetTemperature.Connect(_Functions.Card());
        }

        private void targetTemperature_TargetTemperatureChanged(object sender, EventArgs e)
        {
            PopUpTarget.IsOpen = false;
        }

        private void PopUpTarget_Opened(object sender, EventArgs e)
        {
            targetTemperature.Refresh();
        }

        private void btnGraph_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("H1Buttons Graph");
            _Functions.Graph();
        }

        private void btnGains_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("H1Buttons Gains");
            _Functions.Gains();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("H1Buttons Export");
            _Functions.Export();
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("H1Buttons Settings");
            // Settings is static, and passing the card moves the shared settings window to this
            // card's entries.
            MenuFunctions.Settings(_Functions.Card());
        }
    }
}
