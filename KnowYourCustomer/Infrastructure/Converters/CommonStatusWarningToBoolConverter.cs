using KnowYourCustomer.Models;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Converters
{
    /// <summary>
    /// True only for Warning. Converting false back gives Init, not whatever status was set
    /// before.
    /// </summary>
    public class CommonStatusWarningToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (CommonStatus)value == CommonStatus.Warning;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? CommonStatus.Warning : CommonStatus.Init;
        }
    }
}
