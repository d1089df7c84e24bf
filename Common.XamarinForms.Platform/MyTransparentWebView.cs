using Xamarin.Forms;

namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// A WebView whose renderer draws no background, so the page shows through the HTML.
    /// </summary>
    public class MyTransparentWebView : WebView
    {
    }
}
