/*
 * Shows a given web address in a modal page's WebView and closes the modal when OK is pressed.
 */
using System;
using Common.XamarinForms.Platform;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace KnowYourCustomer.Views.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UriPreviewPage : BaseModalPage
    {
        public UriPreviewPage(string uri)
        {
            InitializeComponent();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            // The address is passed to the WebView unchanged as a URL source.
            WebViewControl.Source = new UrlWebViewSource { Url = uri };
        }

        private async void ButtonOk_OnClicked(object sender, EventArgs e)
        {
            // Pops the top modal page, which returns to the page beneath it.
            await this.Navigation.PopModalAsync();
        }
    }
}
