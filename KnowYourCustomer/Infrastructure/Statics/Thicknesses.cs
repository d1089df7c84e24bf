/*
 * Shared Thickness values: zero on all sides, and a 20-unit top inset named for the iOS status
 * bar.
 */
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Statics
{
    public static class Thicknesses
    {
        public static Thickness Empty
        {
            get
            {
                return new Thickness(0, 0, 0, 0);
            }
        }

        public static Thickness IosStatusBar
        {
            get { return new Thickness(0, 20, 0, 0); }
        }
    }
}
