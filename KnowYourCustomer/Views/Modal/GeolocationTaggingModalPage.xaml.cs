/*
 * Modal page code-behind whose XAML layout is compiled at build time and loaded by the
 * constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeolocationTaggingModalPage : GeolocationTaggingModalPageXaml
    {
        public GeolocationTaggingModalPage()
        {
            // Builds the controls declared in XAML; named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}
