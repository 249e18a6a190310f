using System;
using System.Windows;
using System.Windows.Controls;

using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;

namespace TelleBex.User_Controls.Misc
{
    /// <summary>
    /// One axis of a DRO: its name, its position in the user's units, and the buttons that zero and lock it.
    /// The units and the zero button's visibility come from the resources "units" and "buttonVisibility" of the DRO it is in.
    /// </summary>
    public partial class SingleAxisDRO : UserControl
    {
        public static readonly DependencyProperty AxisProperty = DependencyProperty.Register("Axis", typeof(string), typeof(SingleAxisDRO), new UIPropertyMetadata(""));
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(double), typeof(SingleAxisDRO), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnPositionPropertyChanged));
        public static readonly DependencyProperty LockedProperty = DependencyProperty.Register("Locked", typeof(bool), typeof(SingleAxisDRO), new UIPropertyMetadata(false));

        public SingleAxisDRO()
        {
            InitializeComponent();

            Core.MUnits_Changed += Core_MUnits_Changed;
        }

        /// <summary>
        /// The axis name shown (X, Y, Z...)
        /// </summary>
        public string Axis
        {
            get { return (string)GetValue(AxisProperty); }
            set { SetValue(AxisProperty, value); }
        }

        /// <summary>
        /// The position in microns
        /// </summary>
        public double Position
        {
            get { return (double)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        /// <summary>
        /// True while the axis is locked
        /// </summary>
        public bool Locked
        {
            get { return (bool)GetValue(LockedProperty); }
            set { SetValue(LockedProperty, value); }
        }

        /// <summary>
        /// The zero button was clicked
        /// </summary>
        public event RoutedEventHandler ButtonClicked;

        /// <summary>
        /// The lock button was clicked; it is shown only where this event is handled
        /// </summary>
        public event EventHandler LockClicked;

        private static void OnPositionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as SingleAxisDRO).ShowPosition();
        }

        private void ShowPosition()
        {
            lblPosition.Content = UnitConvert.PrintMicronsToUnits(Position);
        }

        private void Core_MUnits_Changed(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowPosition();
            }));
        }

        private void SingleAxisDRO_Loaded(object sender, RoutedEventArgs e)
        {
            btnLock.Visibility = (LockClicked != null) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnZero_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonClicked != null)
                ButtonClicked(this, e);
        }

        private void btnLock_Click(object sender, RoutedEventArgs e)
        {
            if (LockClicked != null)
                LockClicked(this, e);
        }
    }
}
