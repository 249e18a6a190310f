/*
 * Forwards each toolbar click of a second-generation heater card to the Heater2Functions given to
 * Connect, logging the click through Core.Log first. Target temperature, bath offset and export
 * call that object directly, while settings hand its card to the shared MenuFunctions.Settings.
 */
using TelleBex.UI_Classes;
using Obvavia.LLII_Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// The toolbar of a second-generation heater card: its target temperature, bath offset, export and settings.
    /// </summary>
    public partial class H2Buttons : UserControl
    {
        /// <summary>
        /// Set only by Connect. Every click handler dereferences it, so Connect must run before any
        /// button can be clicked.
        /// </summary>
        private Heater2Functions _Functions;

        public H2Buttons()
        {
            InitializeComponent();
        }

        public void Connect(Heater2Functions func)
        {
            if (func == null)
            {
                throw new ArgumentNullException("Heater2Functions cannot be null");
            }
            _Functions = func;
        }

        private void btnTarget_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("H2Buttons Target Temperature");
            _Functions.TargetTemperature();
        }

        private void btnBathOffset_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("H2Buttons Bath Offset");
            _Functions.BathOffset();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("H2Buttons Export");
            _Functions.Export();
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("H2Buttons Settings");
            MenuFunctions.Settings(_Functions.Card());
        }
    }
}
