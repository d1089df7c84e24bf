/*
 * Content view base that carries a settable view model reference; its constructor does nothing.
 */
using KnowYourCustomer.ViewModels;
using Xamarin.Forms;

namespace KnowYourCustomer.Views.Control
{
	public class ControlBase : ContentView
	{
		public BaseViewModel ViewModel { get; set; }

		public ControlBase ()
		{
		}
	}
}
