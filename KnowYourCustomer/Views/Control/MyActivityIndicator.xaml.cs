/*
 * Wraps an activity indicator whose visibility and spinning are switched together by RunningSet.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyActivityIndicator : ContentView
	{
		public MyActivityIndicator()
		{
			InitializeComponent();
		}

		public void RunningSet(bool val)
		{
			IsVisible = val;
			ActivityIndicatorDefault.IsRunning = val;
		}
	}
}
