using System;
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// A whole-number slider with what it sets written before it, its value after it and, unless hidden, its end values either side.
    /// </summary>
    public partial class uC_Slider : UserControl
    {
        public uC_Slider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows or hides the end values either side of the slider
        /// </summary>
        public void ShowHideEnd(bool show)
        {
            lblMin.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            lblMax.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// What the value sets
        /// </summary>
        public void SetUse(string use)
        {
            lblUse.Content = use;
        }

        /// <summary>
        /// The range of the slider and its value
        /// </summary>
        public void SetSlider(int min, int value, int max)
        {
            sldValue.Minimum = min;
            sldValue.Maximum = max;
            sldValue.Value = value;
            lblMin.Content = min.ToString();
            lblMax.Content = max.ToString();
        }

        /// <summary>
        /// The value set
        /// </summary>
        public int GetValue()
        {
            return Convert.ToInt32(sldValue.Value);
        }
    }
}
