/*
 * Shows a thank-you modal: pressing OK reveals an animation overlay, uppercases the translated
 * thank-you text and plays a chained animation. It then waits three seconds and returns the app to
 * its root. Animate slides two content views, hides them and their images, then fades and scales
 * the logos and label in turn.
 */
using System;
using System.Threading.Tasks;
using KnowYourCustomer.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Modal.Zallenor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZallenorThankYouPage : ThankYouPageXaml
    {
        public ZallenorThankYouPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the XAML-defined text stack to the base page.
        /// </summary>
        protected override StackLayout AbstractStackLayoutTexts => StackLayoutTexts;

        async void ButtonOk_CustomizedOnClicked(object sender, EventArgs e)
        {
            ContentViewAnimation.IsVisible = true;

            // Text is set before Animate, so the label already holds it when it fades in.
            LabelThankYou.Text = TranslateExtension.Translate("TextThankYou").ToUpper();

            await Animate();

            await Task.Delay(3000);

            App.GoToRoot(true, true);
        }

        async Task Animate()
        {
            // Sizes are read at call time, so the layout must already be measured.
            var absoluteWidth = AbsoluteLayoutAnimation.Width;
            var absoluteHeight = AbsoluteLayoutAnimation.Height;
            var imageWidth = ImageAnimation1.Width;
            var imageHeight = ImageAnimation1.Height;
            var time = 500;

            // With a 400-wide layout and 100-wide image, x ends at 250.
            await
                ContentViewAnimation1.LayoutTo(
                    new Rectangle(
                        (absoluteWidth + imageWidth) / 2,
                        (absoluteHeight - imageHeight) / 2,
                        imageWidth, imageHeight), Convert.ToUInt32(time * 2), Easing.SinOut);

            await ContentViewAnimation2.LayoutTo(new Rectangle(
                (absoluteWidth - imageWidth) / 2,
                (absoluteHeight - imageHeight) / 2 - imageHeight,
                imageWidth, imageHeight), Convert.ToUInt32(time * 2), Easing.SinOut);

            ContentViewAnimation1.IsVisible = false;
            ContentViewAnimation2.IsVisible = false;

            ImageAnimation1.IsVisible = false;
            ImageAnimation2.IsVisible = false;

            // Steps run one after another: about 3500 ms before the delay.
            await ImageLogoH.FadeTo(1, Convert.ToUInt32(time), Easing.SinOut);
            ImageLogoH.Opacity = 1;

            await ImageLogoH3.ScaleTo(1, Convert.ToUInt32(time), Easing.SinOut);
            ImageLogoH3.Opacity = 1;

            await LabelThankYou.FadeTo(1, Convert.ToUInt32(time), Easing.SinOut);
            LabelThankYou.Opacity = 1;
        }

    }
}
