/*
 * Wraps a label in a reusable view: setting or binding Text stores it in a bindable property whose
 * change callback copies the value into the LabelText label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyViewCell : ContentView
    {
        public MyViewCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Default is null and binding is one-way, so the label follows the source and never writes
        /// back.
        /// </summary>
        public static readonly BindableProperty TextProperty =
             BindableProperty.Create<MyViewCell, string>(
                 p => p.Text, default(string), BindingMode.OneWay, null,
                 (bindable, oldValue, newValue) =>
                 {
                     (bindable as MyViewCell).LabelText.Text = newValue;
                 });

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
