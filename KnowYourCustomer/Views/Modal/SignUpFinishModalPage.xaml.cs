/*
 * Hands the compiled XAML page's named text layouts and processing image to its base page class by
 * overriding that base's abstract visual properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Modal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SignUpFinishModalPage : SignUpFinishModalPageXaml
	{
		#region Constructors

		public SignUpFinishModalPage () 
		{
			// Creates the named XAML elements; until it runs, the overrides below return null.
			InitializeComponent ();
		}

		#endregion

		#region Abstract Visual Properties

		protected override StackLayout AbstractThankYouStackLayoutTexts => StackLayoutTexts;

		protected override StackLayout AbstractProgressingStackLayoutTexts => ProcessingStackLayoutTexts;

		protected override View AbstractProcessingView => ImageProcessing;

		#endregion
	}
}
