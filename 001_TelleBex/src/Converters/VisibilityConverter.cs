using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TelleBex.Converters
{
    /// <summary>
    /// Shows an element while the bound value is true, collapses it otherwise.
    /// </summary>
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is Visibility && (Visibility)value == Visibility.Visible);
        }
    }
}
