/*
 * Binds a group of radio buttons to one split-tunneling option, with each button passing its enum
 * value as the parameter.
 */
using PelraLix.Enums;
using System;
using System.Windows.Data;

namespace PelraLix.Core.Converters
{
    public class RadioButtonCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.Equals((SplitTunnelingOptionsEnum)parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unchecking returns DoNothing, so a button that loses its selection leaves the source
            // alone.
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }
}
