/*
 * Builds the thank-you page from compiled XAML and supplies its text layout to the base class
 * through an overridden property.
 */
namespace KnowYourCustomer.Views.Modal {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ThankYouPage : KnowYourCustomer.Views.Modal.ThankYouPageXaml {

        public ThankYouPage() {
            this.InitializeComponent();
        }

        /// <summary>
        /// The base class obtains this page's StackLayoutTexts layout through this override.
        /// </summary>
        protected override global::Xamarin.Forms.StackLayout AbstractStackLayoutTexts {
            get {
                return this.StackLayoutTexts;
            }
        }
    }
}
