/*
 * Maps a bool binding to a color: the dark color when true, light gray when false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Converters
{
    public class BoolToEnabledDarkColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? App.ColorDark : App.ColorGrayLight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: converting back always yields false.
            return false;
        }
    }
}
