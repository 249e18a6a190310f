/*
 * Opens a terminal on a card picked from a combo box. The box is filled in the order of
 * Core.Cards, so the selected index picks the card directly.
 */
using Obvavia.LLII_Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.Windows
{
    /// <summary>
    /// The terminal (<see cref="User_Controls.uC_Terminal"/>) to the card chosen in the list of cards.
    /// </summary>
    public partial class WinTerminal : Window
    {
        private bool _closed;

        public WinTerminal()
        {
            InitializeComponent();
            Core.Log("Opening Terminal Window");
            foreach (Card card in Core.Cards)
            {
                cboCards.Items.Add(card.Description + " (" + card.Port + ")");
            }
            // Selecting the first entry raises SelectionChanged, which connects the terminal to
            // the first card as soon as the window opens.
            cboCards.SelectedIndex = 0;
        }

        private void cboCards_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            terminal.Connect2Card(Core.Cards[cboCards.SelectedIndex]);
            // The title takes the entry text, which is the description followed by the port in
            // brackets.
            Title = "Terminal - " + cboCards.SelectedItem;
        }

        public bool WindowClosed()
        {
            return _closed;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _closed = true;
        }
    }
}
