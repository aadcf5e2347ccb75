/*
 * Shows an element only when a bound collection of strings contains the binding's converter
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace PelraLix.Core.Converters
{
    public class ArrayValueVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }

            // A value that is not an IEnumerable<string?> becomes null here and ends as Collapsed.
            // For example, ["a","b"] with parameter "b" gives Visible; the match is exact and
            // case-sensitive.
            var itemArray = (value as IEnumerable<string?>)?.ToList();

            if (itemArray?.Count > 0)
            {
                var isVisibility = itemArray?.Any(t => t == (string)parameter);
                return isVisibility == true ? Visibility.Visible : Visibility.Collapsed;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
