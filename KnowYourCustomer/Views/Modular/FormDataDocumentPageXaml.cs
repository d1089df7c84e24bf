/*
 * Abstract page base that fixes the bound model type to FormDataDocumentViewModel for derived
 * pages.
 */
using KnowYourCustomer.ViewModels.Module;
using Xamarin.Forms;

namespace KnowYourCustomer.Views.Modular
{
	public abstract class FormDataDocumentPageXaml : ModelBoundContentPage<FormDataDocumentViewModel>
	{
		/// <summary>
		/// Protected, so only derived pages can call it.
		/// </summary>
		protected FormDataDocumentPageXaml()
		{

		}
	}
}
