/*
 * A compiled-XAML modal page that supplies its XAML-declared text layouts and processing view to
 * the base page through overridden properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace KnowYourCustomer.Views.Modal.Zallenor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZallenorSignUpFinishModalPage : SignUpFinishModalPageXaml
    {
        public ZallenorSignUpFinishModalPage()
        {
            // This assigns the named XAML elements, so the properties below return null before it
            // runs.
            InitializeComponent();
        }
        /// <summary>
        /// The base class reads these overrides.
        /// </summary>
        protected override StackLayout AbstractThankYouStackLayoutTexts { get { return StackLayoutTexts; } }
        protected override StackLayout AbstractProgressingStackLayoutTexts { get { return ProcessingStackLayoutTexts; } }
        protected override View AbstractProcessingView { get { return ImageProcessing; } }
    }
}
