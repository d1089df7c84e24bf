/*
 * Code-behind for a compiled-XAML view whose constructor only builds its markup-defined UI.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyDocumentUpload : MyDocumentUploadXaml
    {
        public MyDocumentUpload()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
