using KnowYourCustomer.Models;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Converters
{
    /// <summary>
    /// True only for InProgress. Converting false back gives Init, not whatever status was set
    /// before.
    /// </summary>
    public class CommonStatusInProgressToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (CommonStatus)value == CommonStatus.InProgress;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? CommonStatus.InProgress : CommonStatus.Init;
        }
    }
}
