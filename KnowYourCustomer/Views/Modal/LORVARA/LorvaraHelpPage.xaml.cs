/*
 * Code-behind for a compiled XAML help page that passes its XAML-defined help-items StackLayout to
 * the HelpPageXaml base through an override.
 */
using System.Diagnostics.CodeAnalysis;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Modal.LORVARA
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LorvaraHelpPage : HelpPageXaml
	{
		public LorvaraHelpPage()
		{
			InitializeComponent();
		}

        /// <summary>
        /// StackLayoutHelpItems is assigned by InitializeComponent, so reads before the constructor
        /// finishes return null.
        /// </summary>
        protected override StackLayout AbstractStackLayoutHelpItems => StackLayoutHelpItems;
	}
}
