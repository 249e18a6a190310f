/*
 * Sets up Z following between motion cards: a combo box picks the master and a check box per
 * motion card picks the followers. Pressing follow stops all existing follows, then starts each
 * checked card following from the master's current Z. Each follower is also subscribed to the
 * master's FollowZ event, then the master is flagged and the window closes. Each pair's key is the
 * card's index in Core.Cards, which ties the combo box, the check boxes and the cards together.
 * Instances share a static stopwatch and open-window count, managed as in the calibration window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using Obvavia.LLII_Core;

namespace TelleBex.Windows
{
    /// <summary>
    /// Interaction logic for ZFollow.xaml
    /// </summary>
    public partial class ZFollow : Window
    {
        private static Stopwatch m_StopWatch = new Stopwatch();
        private static int m_NumWin = 0;
        /// <summary>
        /// Combo box items, each pairing a Core.Cards index with the card's description and port.
        /// </summary>
        List<ComboBoxPairs> cbp = new List<ComboBoxPairs>();
        /// <summary>
        /// One check box per motion card, keyed by the same Core.Cards index.
        /// </summary>
        List<CheckBoxPairs> chkBools = new List<CheckBoxPairs>();
        public ZFollow()
        {
            InitializeComponent();

            // Cards that aren't MotionCard are skipped, so keys can have gaps; for example cards
            // [motion, other, motion] give keys 0 and 2.
            for (int i = 0; i < Core.Cards.Count(); i++)
            {
                MotionCard TelleBexCard = Core.Cards[i] as MotionCard;
                if (TelleBexCard != null)
                {
                    cbp.Add(new ComboBoxPairs(i, (TelleBexCard.Description + " (" + TelleBexCard.Port + ")").ToString()));
                    CheckBox chk = new CheckBox();
                    chk.Content = (TelleBexCard.Description + " (" + TelleBexCard.Port + ")").ToString();
                    CheckBoxPairs chkBoolPair = new CheckBoxPairs(i, chk);
                    chkBools.Add(chkBoolPair);
                    StkFollowees.Children.Add(chkBoolPair._Value);
                }

                //Bind the list of motion cards to the combo box.
                cmbMaster.DisplayMemberPath = "_Value";
                // _Key becomes the selected value, which the handlers cast to int and use to index
                // Core.Cards.
                cmbMaster.SelectedValuePath = "_Key";
                cmbMaster.ItemsSource = cbp;
                if (cbp.Count > 0)
                {
                    // Selecting the first entry means a master is already chosen when the window
                    // opens.
                    cmbMaster.SelectedIndex = 0;
                }
            }

            // The first window attaches CloseUseage to Core.Closing; Window_Closing detaches it
            // when the count returns to zero.
            if (m_NumWin == 0)
            {
                Core.Closing += CloseUseage;
            }

            Interlocked.Increment(ref m_NumWin);
        }

        private void StopAllFollows()
        {
            // For every card flagged ZMaster, each motion card in Core.Cards is told to stop
            // following it, the master itself included.
            foreach (Card _card in Core.Cards)
            {
                MotionCard card = _card as MotionCard;
                if (card != null && card.ZMaster)
                {
                    foreach (Card _targetcard in Core.Cards)
                    {
                        MotionCard targetcard = _targetcard as MotionCard;
                        if (targetcard != null)
                        {
                            targetcard.StopFollow(card);
                        }
                    }
                }
            }
        }

        private void btnFollow_Click(object sender, RoutedEventArgs e)
        {
            // Existing follows are stopped before any new ones start.
            StopAllFollows();

            MotionCard master = Core.Cards[(int)cmbMaster.SelectedValue] as MotionCard;
            // The master's Z is read once and passed to every follower as its starting reference.
            double masterZ = master.PositionZ;
            foreach (CheckBoxPairs chkPair in chkBools)
            {
                // The master's own check box is skipped, even if it was ticked before being
                // hidden.
                if(chkPair._Key != (int)cmbMaster.SelectedValue)
                {
                    bool? check = chkPair._Value.IsChecked;
                    if (check ?? false)
                    {
                        MotionCard target = Core.Cards[chkPair._Key] as MotionCard;
                        target.StartFollow(masterZ);
                        // The follower's handler is added to the master's FollowZ event, and the
                        // master is then flagged ZMaster so StopAllFollows finds it next time.
                        master.FollowZ += target.FollowZHandler;
                    }
                }
            }
            master.ZMaster = true;

            this.Close();
        }

        private void cmbMaster_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (CheckBoxPairs chkPair in chkBools)
            {
                // Only the selected master's check box is hidden; every other box is shown again
                // whenever the selection changes.
                if (chkPair._Key == (int)cmbMaster.SelectedValue)
                {
                    chkPair._Value.Visibility = Visibility.Hidden;
                }
                else
                {
                    chkPair._Value.Visibility = Visibility.Visible;
                }
            }
        }

        private void CloseUseage()
        {
            m_StopWatch.Stop();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The last window to close detaches from Core.Closing and stops the shared stopwatch.
            Interlocked.Decrement(ref m_NumWin);

            if (m_NumWin <= 0)
            {
                Core.Closing -= CloseUseage;
                CloseUseage();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the first window to load starts the shared stopwatch.
            if (!m_StopWatch.IsRunning)
            {
                m_StopWatch.Start();
            }
        }
    }

    /// <summary>
    /// Combo box item: _Key is a Core.Cards index and _Value is the text shown.
    /// </summary>
    public class ComboBoxPairs
    {
        public int _Key { get; set; }
        public string _Value { get; set; }

        public ComboBoxPairs(int _key, string _value)
        {
            _Key = _key;
            _Value = _value;
        }
    }

    /// <summary>
    /// Pairs a Core.Cards index with the check box created for that card.
    /// </summary>
    public class CheckBoxPairs
    {
        public int _Key { get; set; }
        public CheckBox _Value { get; set; }

        public CheckBoxPairs(int _key, CheckBox _value)
        {
            _Key = _key;
            _Value = _value;
        }
    }
}
