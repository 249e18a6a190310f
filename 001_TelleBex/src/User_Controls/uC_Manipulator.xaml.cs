using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using TelleBex.Backend;
using TelleBex.Converters;
using Obvavia.LLII_Core;
using TelleBex.UI_Classes;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// A Manipulator - just simply connect up to a card
    /// </summary>
    public partial class uC_Manipulator : UserControl
    {
        private MotionFunctions _Functions;

        public uC_Manipulator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Done this way as we need to ensure that
        /// the Settings are LOADED and so on
        /// </summary>
        private void SetBindings()
        {
            //Slightly different now we need to hide the whole thing based on
            //the overall global state of the Motion Buttons.
            Binding b = new Binding("MotionButtons")
            {
                Mode = BindingMode.OneWay,
                Source = LL2Control.Settings,
                Converter = new VisibilityConverter()
            };
            // M1Buttons visibility follows Settings.MotionButtons through VisibilityConverter. The
            // binding is OneWay, so the control never writes back to the settings.
            BindingOperations.SetBinding(this.M1Buttons, VisibilityProperty, b);
        }

        #region Connecting and Handling things
        
        /// <summary>
        /// Connect a Motion Card to this User Control for ALL Motion Functions
        /// </summary>
        /// <param name="func"></param>
        public void Connect(MotionFunctions func)
        {
            // Failing fast here means Card() and both child views always work from a non-null
            // MotionFunctions.
            if (func == null)
            {
                throw new ArgumentNullException("MotionFunctions cannot be null");
            }

            //Need to store the Functions
            _Functions = func;
      
            //Connect up to the views
            this.mainDro.Connect2Card(_Functions.Card());   
            // The DRO and the buttons both take their card from the same MotionFunctions, so they
            // always show and drive the same card.
            this.M1Buttons.Connect(_Functions);
        }

        /// <summary>
        /// Return for Management
        /// </summary>
        /// <returns></returns>
        public Card Card()
        {
            // Throws NullReferenceException if called before Connect.
            return _Functions.Card();
        }

        /// <summary>
        /// No functionality attached to Manipulator View
        /// yet, but this is needed.
        /// </summary>
        public void StopTick(bool stop)
        {
            
        }
        #endregion
    }
}
