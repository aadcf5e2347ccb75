/*
 * Shows an element only when the string form of the bound value equals the converter parameter.
 * For example, value 3 with parameter "3" gives Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace PelraLix.Core.Converters
{
    public class SliderImageVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The comparison is ordinal and case-sensitive, and any other value collapses the
            // element.
            if (System.Convert.ToString(value) != (string)parameter)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
