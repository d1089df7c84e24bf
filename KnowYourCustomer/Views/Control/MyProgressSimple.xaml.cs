/*
 * Draws a simple progress bar by splitting a grid between two star-sized columns according to a
 * bindable Progress value. Each time Progress changes, the callback resizes the filled column and
 * the remaining column so their widths keep the ratio of progress to what is left.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProgressSimple : ContentView
    {
        /// <summary>
        /// Binds one way by default, so the control takes values from its source and never writes
        /// back.
        /// </summary>
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create (
                                                                        propertyName: "Progress",
                                                                        returnType: typeof(double),
                                                                        declaringType: typeof(MyProgressSimple),
                                                                        defaultValue: 0.0,
                                                                        defaultBindingMode: BindingMode.OneWay,
                                                                        validateValue: null,
                                                                        propertyChanged: (bindable, oldValue, newValue) => {
                                                                            var ctrl = (MyProgressSimple)bindable;
                                                                            var newVal = (double)newValue;
                                                                            // Values above 1 are capped so the filled column
                                                                            // never exceeds the full width; for example, 1.5
                                                                            // becomes 1 and the remaining column gets 0 star.
                                                                            if (newVal > 1) newVal = 1;

                                                                            // Star widths share the row in proportion, so 0.3
                                                                            // gives 0.3* against 0.7*, filling 30% of the width.
                                                                            ctrl.ColumnProgress.Width = new GridLength(newVal, GridUnitType.Star);
                                                                            ctrl.ColumnProgressLeft.Width = new GridLength(1 - newVal, GridUnitType.Star);
                                                                        });
        public double Progress {
            get {
                return (double)GetValue (ProgressProperty);
            }
            set {
                SetValue (ProgressProperty, value);
            }
        }

        public MyProgressSimple ()
        {
            // Creates the ColumnProgress and ColumnProgressLeft columns that the Progress callback
            // resizes.
            InitializeComponent ();
        }
    }
}
