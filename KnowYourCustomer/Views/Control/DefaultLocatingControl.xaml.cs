/*
 * Content view whose Title and Tip bindable properties push each new value straight into the
 * LabelTitle and LabelTip labels from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DefaultLocatingControl : ContentView
	{
		/// <summary>
		/// The default is null, and the callback fires only on a real change, so the label keeps
		/// its XAML text until a non-null Title arrives.
		/// </summary>
		public static readonly BindableProperty TitleProperty =
			BindableProperty.Create(nameof(Title), typeof(string), typeof(DefaultLocatingControl), null,
									propertyChanged: (bindable, oldValue, newValue) => ((DefaultLocatingControl)bindable).LabelTitle.Text = (string)newValue);

		public static readonly BindableProperty TipProperty =
			BindableProperty.Create(nameof(Tip), typeof(string), typeof(DefaultLocatingControl), null,
									propertyChanged: (bindable, oldValue, newValue) => ((DefaultLocatingControl)bindable).LabelTip.Text = (string)newValue);

		public DefaultLocatingControl()
		{
			// This creates the labels that both change callbacks write to.
			InitializeComponent();
		}

		public string Title
		{
			get => (string) GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public string Tip
		{
			get => (string) GetValue(TipProperty);
			set => SetValue(TipProperty, value);
		}
	}
}
