using System;
using System.Globalization;
using KnowYourCustomer.Models;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Converters
{
    /// <summary>
    /// True only for Error. Converting false back gives Init, not whatever status was set
    /// before.
    /// </summary>
    public class CommonStatusErrorToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (CommonStatus)value == CommonStatus.Error;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? CommonStatus.Error : CommonStatus.Init;
        }
    }
}
