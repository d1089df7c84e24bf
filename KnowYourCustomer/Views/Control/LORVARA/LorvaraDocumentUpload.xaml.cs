/*
 * Code-behind for a control, derived from MyDocumentUploadXaml, whose layout is compiled from
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control.LORVARA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]	
    public partial class LorvaraDocumentUpload : MyDocumentUploadXaml
    {
        public LorvaraDocumentUpload()
        {
            // Builds the XAML-declared elements; without it the control has no content.
            InitializeComponent();
        }
    }
}
