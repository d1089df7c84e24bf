/*
 * Presents a tappable checkbox with an optional text label, driven by three bindable properties.
 * Changing Text sets the label and switches the layout between a bare look and a gray padded
 * panel. FontSize passes straight to the label. IsChecked recolors the box, shows or hides the
 * tick and raises CheckedChanged. A tap flips IsChecked, so taps and bindings take the same path.
 */
using System;
using KnowYourCustomer.Infrastructure.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MySwitch : ContentView
    {
        /// <summary>
		/// Text dependency property
		/// </summary>
		public static readonly BindableProperty TextProperty = BindableProperty.Create(
            "Text",
            typeof(string),
            typeof(MySwitch),
            default(string),
            BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (MySwitch)bindable;
                var labelView = control.TextLabel;
                var message = (string)newValue;
                // The message is assigned as plain label text only when ProcessLinkText returns
                // false.
                if (!labelView.ProcessLinkText(message))
                    labelView.Text = message;
                // Null, empty or whitespace text hides the label and clears the gray background,
                // leaving only a top padding of 4. Any other text shows the label on a gray panel
                // padded 4 horizontally and 6 vertically.
                if (string.IsNullOrWhiteSpace(message))
                {
                    labelView.IsVisible = false;
                    control.BackgroundColor = App.ColorDefault;
                    control.StackLayoutContent.Padding = new Thickness(0, 4, 0, 0);
                }
                else
                {
                    labelView.IsVisible = true;
                    control.BackgroundColor = App.ColorGrayLight;
                    control.StackLayoutContent.Padding = new Thickness(4, 6);
                }
            });

        /// <summary>
        /// FontSize dependency property
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            "FontSize",
            typeof(double),
            typeof(MySwitch),
            Device.GetNamedSize(NamedSize.Default, typeof(Label)),
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (MySwitch)bindable;
                // The label's size always follows this property; the default is the platform's
                // Default named size for a Label.
                control.TextLabel.FontSize = (double)newValue;
            });

        /// <summary>
        /// Text with get;set;
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// FontSize with get;set;
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// IsChecked dependency property
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
            "IsChecked",
            typeof(bool),
            typeof(MySwitch),
            false,
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (MySwitch)bindable;
                var value = (bool)newValue;
                // Visuals are updated in this callback rather than in the setter, so a bound value
                // and a tap both recolor the box and toggle the tick.
                control.FrameCheckbox.BackgroundColor = value ? App.ColorPrimaryDark : App.ColorDefault;
                control.ImageTick.IsVisible = value;
                // The event fires after the visuals have changed and carries the new checked
                // state.
                control.CheckedChanged?.Invoke(control, (bool)newValue);
            });
        /// <summary>
        /// CheckedChanged event
        /// </summary>
        public event EventHandler<bool> CheckedChanged;
        
        /// <summary>
        /// IsChecked with get;set;
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        
        public MySwitch()
		{
			InitializeComponent();
			// Under the default style both frames are rounded, with the inner box at radius 14
			// inside a container at 16.
			if (App.IsDefaultStyle)
			{
			    FrameCheckboxContainer.CornerRadius = 16;
			    FrameCheckbox.CornerRadius = 14;
			}
			// The label's TextColor binding reads IsEnabled from this control, so the label's
			// binding context is the control itself; the switch keeps its owner's, which its
			// IsChecked binding reads.
			TextLabel.BindingContext = this;
		}

        public MySwitch(bool isOption):this()
        {
            if (isOption)
            {
                // An option removes this control's padding entirely; otherwise the padding is left
                // as the first constructor set it.
                Padding = new Thickness(0);
            }
        }

        private void OnCheckBoxTapped(object sender, EventArgs args)
        {
            // Going through the setter runs the IsChecked callback, and with the default TwoWay
            // mode the new value flows back to a bound source.
            IsChecked = !IsChecked;
        }
    }
}
