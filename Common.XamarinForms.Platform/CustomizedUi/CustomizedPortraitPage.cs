using Xamarin.Forms;

namespace Common.XamarinForms.Platform.CustomizedUi
{
    /// <summary>
    /// The base of pages that the platform keeps in portrait, such as the camera page.
    /// </summary>
    public class CustomizedPortraitPage : ContentPage
    {
    }
}
