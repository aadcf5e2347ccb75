/*
 * Turns a bound URL string into a BitmapImage for image sources, and passes a null value through
 * unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace PelraLix.Core.Converters
{
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
       System.Globalization.CultureInfo culture)
        {
            var imageUrl = value?.ToString();
            if (imageUrl != null)
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // With OnLoad the whole image is read into memory at EndInit, so the bitmap no
                // longer needs its source afterwards.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                // The text must be an absolute URI, because a relative path makes the Uri
                // constructor throw.
                bitmapImage.UriSource = new Uri(imageUrl, UriKind.Absolute);
                bitmapImage.EndInit();
                return bitmapImage;
            }
            return value;
        }
        // No need to implement converting back on a one-way binding
        public object ConvertBack(object value, Type targetType, object parameter,
          System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
