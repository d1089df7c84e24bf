/*
 * Code-behind for a Xamarin.Forms view whose constructor builds its XAML-compiled layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class GeolocationTaggingControl : GeolocationTaggingControlXaml
	{
		public GeolocationTaggingControl()
		{
			// Creates the XAML-declared elements, so named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
