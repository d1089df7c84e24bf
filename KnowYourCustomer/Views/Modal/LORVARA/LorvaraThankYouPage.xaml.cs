/*
 * Supplies the base thank-you page with the StackLayoutTexts container declared in this page's
 * XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Views.Modal;

namespace KnowYourCustomer.Views.Modal.LORVARA
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class LorvaraThankYouPage : ThankYouPageXaml
	{
		public LorvaraThankYouPage ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Returns the XAML-generated field, which is assigned only once InitializeComponent has
		/// run in the constructor.
		/// </summary>
		protected override StackLayout AbstractStackLayoutTexts 
		{ get { return StackLayoutTexts; } }
	}
}
