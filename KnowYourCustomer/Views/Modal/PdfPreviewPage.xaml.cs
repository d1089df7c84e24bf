/*
 * Modal page that shows the PDF at a given URI in a viewer control and closes itself when the OK
 * button is tapped.
 */
using Common.XamarinForms.Platform;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using System;

namespace KnowYourCustomer.Views.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfPreviewPage : BaseModalPage
    {
        public PdfPreviewPage(string uri)
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            // Assigned after InitializeComponent, which creates the XAML-declared viewer control.
            MyPdfViewerControl.Uri = uri;
        }

        private async void ButtonOk_OnClicked(object sender, EventArgs e)
        {
            // Pops the top modal page, so this page must have been pushed modally.
            await Navigation.PopModalAsync();
        }
    }
}
