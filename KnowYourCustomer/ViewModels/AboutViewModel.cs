/*
 * Sets the page title to "About" and exposes a command that opens a fixed web page through
 * Device.OpenUri.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;

namespace KnowYourCustomer.ViewModels
{
	public class AboutViewModel : BaseViewModel
	{
		public AboutViewModel() : base()
		{
			Title = "About";
			OpenWebCommand = new Command(() => Device.OpenUri(new Uri("https://xamarin.com/platform")));
		}

		public ICommand OpenWebCommand { get; }
	}
}
