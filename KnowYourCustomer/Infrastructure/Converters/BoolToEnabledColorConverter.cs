/*
 * Maps a bool binding to a color: the primary dark color when true, light gray when false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Converters
{
    public class BoolToEnabledColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? App.ColorPrimaryDark : App.ColorGrayLight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: converting back always yields false.
            return false;
        }
    }
}
