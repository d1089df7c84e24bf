/*
 * Displays a text value in a framed label, restyling the frame for Android material style and for
 * the disabled state. In material style the constructor shows the underline box view, narrows the
 * frame padding and hides its border. Setting the Text bindable property copies the value into the
 * label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Common.XamarinForms.Platform;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyFrameEntry : ContentView
    {
        public MyFrameEntry()
        {
            InitializeComponent();

            // Material style swaps the frame border for the underline box view, so all three
            // changes go together.
            if (Toolkit.IsAndroidMaterialStyle)
            {
                this.BoxViewControl.IsVisible = true;
                this.FrameControl.Padding = new Thickness(0, 6);
                this.FrameControl.BorderColor = Color.Transparent;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // This is checked on every size allocation, so disabled styles apply once the view is
            // laid out; there is no branch that restores the enabled styles.
            if(!IsEnabled)
            {
                this.FrameControl.Style = Application.Current.Resources["StyleFrameEntryDisabled"] as Style;
                this.LabelText.Style = Application.Current.Resources["StyleLabelPickerDisabled"] as Style;
                this.BoxViewControl.Style = Application.Current.Resources["StyleFrameEntryUnderlineDisabled"] as Style;
            }
        }

        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(MyFrameEntry),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var text = (string)newValue;
                // A null or empty value becomes a single space, so the label never receives an
                // empty string.
                if (string.IsNullOrEmpty(text))
                    text = " ";

                ((MyFrameEntry)bindable).LabelText.Text = text;
            });

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
