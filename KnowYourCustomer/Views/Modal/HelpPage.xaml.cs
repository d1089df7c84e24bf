using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : HelpPageXaml
    {
        public HelpPage()
        {
            // Must run before the override below is read, or StackLayoutHelpItems is still null.
            InitializeComponent();
        }

        /// <summary>
        /// Hands the XAML-named StackLayoutHelpItems to the base class, which fills it with help
        /// entries.
        /// </summary>
        protected override StackLayout AbstractStackLayoutHelpItems => this.StackLayoutHelpItems;
    }
}
