/*
 * Hosts a motion readout and a button panel and wires both to one Motion2Functions object. The
 * constructor binds the panel's visibility to the shared MotionButtons setting. Connect must run
 * before Card, since Card reads the stored functions object.
 */
using TelleBex.Backend;
using TelleBex.Converters;
using TelleBex.UI_Classes;
using Obvavia.LLII_Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_Motion2.xaml
    /// </summary>
    public partial class uC_Motion2 : UserControl
    {          
        private Motion2Functions _Functions;

        public uC_Motion2()
        {
            InitializeComponent();

            SetBindings();
        }

        private void SetBindings()
        {
            // The settings object's MotionButtons value is converted to a Visibility for the
            // panel, which never writes back.
            Binding b1 = new Binding("MotionButtons");
            b1.Mode = BindingMode.OneWay;
            b1.Source = LL2Control.Settings;
            b1.Converter = new VisibilityConverter();
            BindingOperations.SetBinding(M2Buttons, UIElement.VisibilityProperty, b1);
        }

        public void Connect(Motion2Functions func)
        {
            // Rejects null before anything is stored, so a failed call leaves the control's
            // previous connection in place.
            if (func == null) { throw new ArgumentNullException("MotionFunctions cannot be null");}
            this._Functions = func;
            mainDro.Connect2Card(_Functions.Card());
            M2Buttons.Connect(_Functions);
        
        }

        public Card Card()
        {
            return _Functions.GetCard();
        }

        public void StopTick(bool stop)
        {
        }

    }
}
