/*
 * Shows and edits one amplifier channel of a StAmp2Card. Connect2Card fills the high-pass and
 * low-pass lists from the card, then sets every combo box to the channel's current settings, and
 * each later selection change writes straight back to the card. A DispatcherTimer started in the
 * constructor polls the channel's resistance every five seconds and shows it once the card returns
 * something other than "N". The pre and main gain fields hold the last values chosen in their
 * combo boxes and feed the total gain label. Connect2Card must run before the first tick or any
 * selection event, since all of them use DisplayCard.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Obvavia.LLII_Core;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_AChannel.xaml
    /// </summary>
    public partial class uC_AChannel : UserControl
    {
        /// <summary>
        /// Set only by Connect2Card, and only when the card passed in is a StAmp2Card; any other
        /// card type leaves it unchanged.
        /// </summary>
        private StAmp2Card DisplayCard;
        private ushort Channel;
        private DispatcherTimer Timer = new DispatcherTimer();
        /// <summary>
        /// Last pre and main gains parsed from the combo boxes; SetTotalGain multiplies them.
        /// </summary>
        private ushort pre;
        private ushort main;
        /// <summary>
        /// True only while PopulateFreqs rebuilds the filter lists, so the HP and LP selection
        /// handlers skip writing to the card.
        /// </summary>
        private bool populatingFreqs;

        public uC_AChannel()
        {
            InitializeComponent();
            // Five-second poll; StopTick lets a parent pause or resume it.
            Timer.Interval = TimeSpan.FromMilliseconds(5000);
            Timer.Tick += new EventHandler(Timer_Tick);
            Timer.Start();  
        }

        public void Connect2Card(Card TheCard, ushort Ch)
        {
            if (TheCard is StAmp2Card)
            {
                DisplayCard = (StAmp2Card)TheCard;
                // Clearing and refilling the lists moves their selection to index 0, so without
                // this flag each handler would push that first frequency to the card and overwrite
                // the channel's real setting.
                populatingFreqs = true;
                PopulateFreqs();
                populatingFreqs = false;
                Channel = Ch;
                grpMain.Header = "Channel " + Channel.ToString();
                // Runs after Channel is set, so the reads here and the selection handlers they
                // trigger address the right channel.
                PopulateFromCard();
            }     
        }

        public void StopTick(bool stop)
        {
            if(stop)
                Timer.Stop();
            else
                Timer.Start();
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopped during the card read so ticks cannot queue up behind a slow PrintResistance,
            // then restarted for the next five-second wait.
            Timer.Stop();
            string Resistance = DisplayCard.PrintResistance(Channel);

            // "N" leaves the label as it was, either hidden or showing the last reading.
            if (Resistance != "N")
            {
                lblResistance.Content = "Resistance = " + Resistance;
                lblResistance.Visibility = Visibility.Visible;
                
            }
            Timer.Start();
        }
        /// <summary>
        /// The frequencies come from the card's overall lists, not from the channel, and each list
        /// defaults to its first entry when it is not empty.
        /// </summary>
        public void PopulateFreqs()
        {
            List<ushort> mHP = DisplayCard.GetHPFreq();
            cboHP.Items.Clear();
            foreach (ushort hp in mHP)
                cboHP.Items.Add(hp);
            
            if(cboHP.Items.Count >0)
                cboHP.SelectedIndex = 0;

            List<ushort> ml = DisplayCard.GetLPFreq();
            cboLP.Items.Clear();
            foreach (ushort lp in ml)
                cboLP.Items.Add(lp);
            
            if (cboLP.Items.Count > 0)
                cboLP.SelectedIndex = 0;
        }

        /// <summary>
        /// Picks the list entry equal to the channel's current frequency; if none matches, the
        /// selection stays where PopulateFreqs left it. Setting SelectedIndex below fires the gain
        /// handlers, which is what fills pre, main and the total label.
        /// </summary>
        public void PopulateFromCard()
        {
            if (DisplayCard != null)
            {
                foreach (ushort hp in cboHP.Items)
                {
                    if (DisplayCard.GetHPFreq(Channel) == hp) 
                    {

                        cboHP.SelectedItem = hp;
                        break;
                    }
                }

                foreach (ushort lp in cboLP.Items)
                {
                    if (DisplayCard.GetLPFreq(Channel) == lp) 
                    {
                        cboLP.SelectedItem = lp;
                        break;
                    }
                }

                ushort val = DisplayCard.GetPreGain(Channel);
                // Pre gain 10 maps to index 0 and 100 to index 1; any other value leaves cboPre
                // unchanged.
                switch(val) 
                {
                    case 10:
                        cboPre.SelectedIndex = 0;
                        break;
                    case 100:
                        cboPre.SelectedIndex = 1;
                        break;
                }
                
                val = DisplayCard.GetMainGain(Channel);
                // Main gains 0, 1, 2, 5, 10, 20, 50 and 100 map to indices 0 to 7 in that order;
                // other values leave cboMain unchanged.
                switch(val) 
                {
                    case 0:
                        cboMain.SelectedIndex = 0;
                        break;
                    case 1:
                        cboMain.SelectedIndex = 1;
                        break;
                    case 2:
                        cboMain.SelectedIndex = 2;
                        break;
                    case 5:
                        cboMain.SelectedIndex = 3;
                        break;
                    case 10:
                        cboMain.SelectedIndex = 4;
                        break;
                    case 20:
                        cboMain.SelectedIndex = 5;
                        break;
                    case 50:
                        cboMain.SelectedIndex = 6;
                        break;
                    case 100:
                        cboMain.SelectedIndex = 7;
                        break;
                }
            } 
        }

        private  void cboPre_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           // Expects ComboBoxItem entries whose content is the gain written as digits.
           string preString = (cboPre.SelectedValue as ComboBoxItem).Content.ToString();
           pre = Convert.ToUInt16(preString);
           DisplayCard.SetPreGain(Channel, pre);
           SetTotalGain();
        }

        private void cboMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string mainString = (cboMain.SelectedValue as ComboBoxItem).Content.ToString();
            main = Convert.ToUInt16(mainString);
            DisplayCard.SetMainGain(Channel, main);
            SetTotalGain();
        }

        private void SetTotalGain()
        {
            // A main gain of 0 leaves the total equal to the pre gain. For example, pre 100 and
            // main 50 show "Total Gain = 5000".
            ushort totalGain = pre;
            if (main != 0)
                totalGain = (ushort)(totalGain * main);
            lnlTotGain.Content = "Total Gain = " + totalGain.ToString();
        }
     
        private void cboHP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (populatingFreqs)
                return;
            DisplayCard.SetHPFreq(Channel,(ushort)cboHP.SelectedItem);
        }

        private void cboLP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (populatingFreqs)
                return;
            DisplayCard.SetLPFreq(Channel, (ushort)cboLP.SelectedItem);
        }

        private void btnResTest_Click(object sender, RoutedEventArgs e)
        {
            // No reading is taken here; a result appears only through a later timer tick's
            // PrintResistance call.
            DisplayCard.StartTest(Channel);
        }

      
    }
}
