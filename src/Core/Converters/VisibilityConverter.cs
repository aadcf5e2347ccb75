/*
 * Maps a bound boolean to Visibility and treats null as false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace PelraLix.Core.Converters
{
    class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }

            // False gives Collapsed rather than Hidden, so the element takes no layout space. A
            // value that is not a bool makes this cast throw.
            return (bool)(value) ? Visibility.Visible : Visibility.Collapsed;
        }


        // No need to implement converting back on a one-way binding
        public object ConvertBack(object value, Type targetType, object parameter,
          System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
