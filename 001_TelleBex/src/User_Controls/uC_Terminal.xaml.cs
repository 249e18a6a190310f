/*
 * Gives a text terminal onto a card's connection. Connect2Card subscribes DisplayLine to the
 * connection's Print event, and each line is queued onto the UI thread and written to the log
 * unless the volatile filter drops it. Typed text is split into lines, each line is sent with
 * SendLineGetLineNoPrint, and the command is printed together with its reply. Eight shortcut
 * strings in Settings.TerminalShortcuts appear on labels; clicking a label edits its string, and
 * F1 to F8 send it. The send, pause and menu actions all use DisplayCard, so Connect2Card has to
 * run before them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_Terminal.xaml
    /// </summary>
    public partial class uC_Terminal : UserControl
    {
        Obvavia.LLII_Core.Card DisplayCard;
        int m_Lines = 0; // count lines, just for info
        DispatcherTimer Timer = new DispatcherTimer();
        public uC_Terminal()
        {
            InitializeComponent();
            
            DisplayKeys();
        }

        private object _lock = new object();
        public void Connect2Card(Obvavia.LLII_Core.Card TheCard)
        {
            // Detaching from the previous card's connection first stops the old card from still
            // printing here after a switch, which would mix its lines with the new card's.
            if(DisplayCard != null)
                    DisplayCard.GetConnection().Print -= DisplayLine;
            DisplayCard = TheCard;
            DisplayCard.GetConnection().Print += DisplayLine;
           
                
            // The pause menu check is set from the new card's state so the first mnuPause click
            // toggles in the right direction.
            if (DisplayCard.Paused())
                mnuPause.IsChecked = true;
            else
                mnuPause.IsChecked = false;
        }

        private void DisplayLine(string line, bool volitile)
        {
            // Print touches controls, so the call is queued on this control's dispatcher instead
            // of running on the raising thread.
            Dispatcher.BeginInvoke(new Action(() => { Print(line, volitile);}));            
        }

        private void Print(string line, bool volitile)
        {
            // With chkVol checked, only non-volatile lines are kept; unchecked, all lines are
            // kept. If IsChecked is null, both comparisons are false and nothing is printed.
            if ((chkVol.IsChecked == false) || ((chkVol.IsChecked == true) && (!volitile)))
            {
                m_Lines++;
                // The second argument is true only when chkScroll is checked, so the scroll
                // behaviour follows that box line by line.
                twlSerialLog.AddLine(line, chkScroll.IsChecked == true);
            }
        }

        private void SendToCard(string line)
        {
            // Null, empty and whitespace-only lines, such as the empty piece after a trailing
            // newline, are never sent.
            if (!String.IsNullOrWhiteSpace(line))
            {
                string strLine = line.Replace("\r", "");
                SendLineGetPrintResponce(strLine);
            }
        }

        /// <summary>Send a message from the text box.</summary>
        private void Send()
        {
            try
            {
                // Dropping LF and splitting on CR turns "G0 X1\r\nG1 Y2" into "G0 X1" and "G1 Y2",
                // sent in that order.
                string BareText = txtToSend.Text.Replace("\n", "");
                string[] TheLines = BareText.Split('\r'); // split into lines, send each
                // The box is cleared before sending, so its text is gone even if a send then
                // throws into the empty catch below.
                txtToSend.Text = "";
                foreach (string s in TheLines)
                {                    
                    SendToCard(s);
                }
            }
            catch
            {
            }
        }

        /// <summary>Send a line to the connection, print the reply. </summary>
        private void SendLineGetPrintResponce(string toSend)
        {
            try
            {
                // Tabs in the reply become two spaces, so the only tabs are the two separators.
                // For example "M114" with reply "X:0\tY:0" prints "M114\t\tX:0  Y:0".
                string SomeLines = DisplayCard.GetConnection().SendLineGetLineNoPrint(toSend).Replace("\t", "  ");              
                // Printed as non-volatile, so replies stay visible even with the volatile filter
                // on.
                Print(toSend + "\t\t" + SomeLines, false);
            }
            catch (TimeoutException)
            {
                // Only a timeout is handled here; the command alone is printed.
                Print(toSend, false); // could not send, just print to terminal so you can see what failed
            }
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            Send();
        }

        private void txtToSend_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;
            Send();
            // Marked handled only for Return; other keys go on as usual.
            e.Handled = true;
        }

        private void chkShow_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the box hides card output by unsubscribing; unchecking subscribes again.
            if (DisplayCard != null)
                DisplayCard.GetConnection().Print -= DisplayLine;
        }

        private void chkShow_Unchecked(object sender, RoutedEventArgs e)
        {
            if (DisplayCard != null)
                DisplayCard.GetConnection().Print += DisplayLine;
        }

        public void DisplayKeys()
        {
            // Label Fn shows entry n-1, so the shortcut list must hold at least eight entries.
            lblF1.Content = TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[0];
            lblF2.Content = TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[1];
            lblF3.Content = TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[2];
            lblF4.Content = TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[3];
            lblF5.Content = TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[4];
            lblF6.Content = TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[5];
            lblF7.Content = TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[6];
            lblF8.Content = TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[7];
        }

        private void SetKeys(int id)
        {
            // Labels pass 1 to 8; the list index is 0 to 7, while the dialog message shows the
            // 1-based number again.
            id -= 1; // 0 based
            // A null entry is replaced by an empty string first so the dialog gets a non-null
            // default.
            if (TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[id] == null)
                TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[id] = "";
            Tuple<string, bool?> retval = WindowControl.InputDialog(Application.Current.Resources["TER_HKeyTitle"].ToString(),       // title
                                                                     string.Format(Application.Current.Resources["TER_HKeyMessage"].ToString(), id+1), 
                                                                     TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[id],   // default
                                                                     InputDialog.InputType_t.STRING);

            // Only an explicit true confirms; false or null leaves the shortcut unchanged and the
            // labels are not redrawn.
            if (retval.Item2 == true)
            {                
                TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[id] = retval.Item1;
                DisplayKeys();
            }
        }

        private void lbl1_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(1);
        }

        private void lbl2_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(2);
        }

        private void lbl3_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(3);
        }

        private void lbl4_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(4);
        }

        private void lbl5_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(5);
        }

        private void lbl6_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(6);
        }

        private void lbl7_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(7);
        }

        private void lbl8_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SetKeys(8);
        }

        private void KeysPreviewKeyUp(object sender, KeyEventArgs e)
        {
            // F1 to F8 send entries 0 to 7; a blank entry is skipped by SendToCard, and other keys
            // do nothing.
            switch (e.Key)
            {
                case Key.F1:
                    SendToCard(TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[0]);
                    break;
                case Key.F2:
                    SendToCard(TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[1]);
                    break;
                case Key.F3:
                    SendToCard(TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[2]);
                    break;
                case Key.F4:
                    SendToCard(TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[3]);
                    break;
                case Key.F5:
                    SendToCard(TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[4]);
                    break;
                case Key.F6:
                    SendToCard(TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[5]);
                    break;
                case Key.F7:
                    SendToCard(TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[6]);
                    break;
                case Key.F8:
                    SendToCard(TelleBex.Backend.LL2Control.Settings.TerminalShortcuts[7]);
                    break;
                default:
                    break;
            }
        }

        public void FocusInput()
        {
            txtToSend.Focus();
        }

        private void mnuPause_Click(object sender, RoutedEventArgs e)
        {
            // Reads the card's current pause state and flips it, keeping the menu check equal to
            // the new state.
            if (DisplayCard.Paused())
            {
                DisplayCard.PauseTick(false);
                mnuPause.IsChecked = false;
            }
            else
            {
                DisplayCard.PauseTick(true);
                mnuPause.IsChecked = true;
            }
        }

        private void mnuHKeys_Click(object sender, RoutedEventArgs e)
        {
            // The shortcut row is toggled between hidden (height 0) and 50 pixels, with the menu
            // check following.
            if (rowKeys.Height.Value > 0)
            {
                rowKeys.Height = new GridLength(0);
                mnuHKeys.IsChecked = false;
            }
            else
            {
                rowKeys.Height = new GridLength(50);
                mnuHKeys.IsChecked = true;
            }
        }

        private void mnuTalk2Card_Click(object sender, RoutedEventArgs e)
        {
            DisplayCard.Talk2Card();
        }

        private void mnuClearBuffers_Click(object sender, RoutedEventArgs e)
        {
            DisplayCard.GetConnection().ClearBuffers();
            
        }
    }   // end class
}
