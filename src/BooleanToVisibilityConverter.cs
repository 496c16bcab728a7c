/*
 * Converts between bool binding values and Visibility: true shows an element, and false or null
 * collapses it. A non-null value that is not a bool makes the cast throw InvalidCastException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Data;
using System.Globalization;

namespace Expenser
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;

           bool myValue = (bool) value;
            return myValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible maps back to true; Collapsed maps back to false.
            Visibility myVisibility = (Visibility)value;
            return (myVisibility == Visibility.Visible);
        }

        #endregion
    }
}
