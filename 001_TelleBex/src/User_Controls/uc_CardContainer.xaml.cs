using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Obvavia.LLII_Core;
using TelleBex.UI_Classes;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// The content of a card's tab: the view of its card type, connected to the card's functions. For a StAmp II card
    /// the amplifier (top) and stimulus (bottom) of each of its channels.
    /// </summary>
    public partial class uc_CardContainer : UserControl
    {
        private MenuFunctions _Functions;

        /// <summary>
        /// Stops (true) or restarts (false) the view's updates.
        /// </summary>
        private Action<bool> _StopTick = (stop) => { };

        public uc_CardContainer(Card card, MenuFunctions func)
        {
            InitializeComponent();
            Card = card;
            _Functions = func;

            if (func is MotionFunctions)
            {
                uC_Manipulator view = new uC_Manipulator();
                view.Connect((MotionFunctions)func);
                _StopTick = view.StopTick;
                mainGrid.Children.Add(view);
            }
            else if (func is Motion2Functions)
            {
                uC_Motion2 view = new uC_Motion2();
                view.Connect((Motion2Functions)func);
                _StopTick = view.StopTick;
                mainGrid.Children.Add(view);
            }
            else if (func is HeaterFunctions)
            {
                uC_Heater view = new uC_Heater();
                view.Connect((HeaterFunctions)func);
                _StopTick = view.StopTick;
                mainGrid.Children.Add(view);
            }
            else if (func is Heater2Functions)
            {
                uC_Heater2 view = new uC_Heater2();
                view.Connect((Heater2Functions)func);
                mainGrid.Children.Add(view);
            }
            else if (func is PerfusionFunctions)
            {
                uC_Perfusion view = new uC_Perfusion();
                view.Connect2Card((PerfusionFunctions)func);
                _StopTick = view.StopTick;
                mainGrid.Children.Add(view);
            }
            else if (func is StAmpFunctions)
            {
                StAmp2Card stamp = ((StAmpFunctions)func).Card();
                UniformGrid channels = new UniformGrid { Rows = 2, Columns = stamp.Channels };
                uC_SChannel[] stims = new uC_SChannel[stamp.Channels];
                for (ushort ch = 0; ch < stamp.Channels; ch++)
                {
                    uC_AChannel amp = new uC_AChannel();
                    amp.Connect2Card(stamp, ch);
                    _StopTick += amp.StopTick;
                    channels.Children.Add(amp);

                    stims[ch] = new uC_SChannel();
                    stims[ch].Connect2Card(stamp, ch);
                    _StopTick += stims[ch].StopTick;
                }
                foreach (uC_SChannel stim in stims)
                {
                    channels.Children.Add(stim);
                }
                mainGrid.Children.Add(channels);
            }
        }

        /// <summary>
        /// The card shown.
        /// </summary>
        public Card Card { get; private set; }

        /// <summary>
        /// The tab is shown: the view updates, the menus act on this card.
        /// </summary>
        public void Selected()
        {
            _Functions?.Selected();
            _StopTick(false);
        }

        /// <summary>
        /// The tab is hidden: the view stops updating.
        /// </summary>
        public void UnSelected()
        {
            _StopTick(true);
        }
    }
}
