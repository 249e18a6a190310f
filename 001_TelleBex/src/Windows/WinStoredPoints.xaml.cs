/*
 * Shows and edits the points stored for a motion card. Connect2Card must come before any button,
 * because every handler uses the StoredPoints it receives. Each change is followed by Refresh, and
 * the list's selected index is used as the point's index.
 */
using Obvavia.LLII_Core;
using System;
using System.Windows;

namespace TelleBex.Windows
{
    /// <summary>
    /// The points stored for a motion card (<see cref="StoredPoints"/>): the card's position is added as a point, a point
    /// is gone to, deleted, or all are cleared.
    /// </summary>
    public partial class WinStoredPoints : Window
    {
        private StoredPoints _Points;
        private bool _closed;

        public WinStoredPoints()
        {
            InitializeComponent();
        }

        public void Connect2Card(IMotionCard card, StoredPoints points)
        {
            Title = "Stored Points - " + card.Description;
            _Points = points;
            Refresh();
        }

        private void Refresh()
        {
            // Clearing ItemsSource first makes the list rebind even if Points() hands back the
            // same collection.
            list.ItemsSource = null;
            list.ItemsSource = _Points.Points();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            _Points.Add();
            Refresh();
        }

        private void btnGoto_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and then the button does nothing;
            // going to a point leaves the list unchanged, so there is no Refresh.
            if (list.SelectedIndex >= 0)
            {
                _Points.GoToPoint(list.SelectedIndex);
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (list.SelectedIndex >= 0)
            {
                _Points.Delete(list.SelectedIndex);
                Refresh();
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            _Points.DeleteAll();
            Refresh();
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
