/*
 * A NavigationPage whose two constructors share Init, which sets the bar colour from the
 * ColorPrimary application resource and makes bar text and background white.
 */
using Xamarin.Forms;

namespace KnowYourCustomer.Views
{
    public class MyNavigationPage : NavigationPage
    {
        public MyNavigationPage(Page root) : base(root)
        {
            Init();
        }

        public MyNavigationPage()
        {
            Init();
        }

        void Init()
        {
            BarBackgroundColor = (Color)Application.Current.Resources["ColorPrimary"];
            BarTextColor = Color.White;
            BackgroundColor = Color.White;
        }
    }
}
