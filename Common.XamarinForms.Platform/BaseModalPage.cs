using Xamarin.Forms;

namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// The base of the pages the app shows modally.
    /// </summary>
    public class BaseModalPage : ContentPage
    {
    }
}
