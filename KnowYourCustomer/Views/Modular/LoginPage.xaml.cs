/*
 * Shows a typed access code as a row of six slots, with one label for each character of the
 * cleaned code and dot markers for the empty slots. The text-changed handler uppercases the input,
 * writes back the last accepted input when the cleaned code is longer than six characters, and
 * otherwise rebuilds the row. The last accepted raw input is kept between calls so repeats are
 * skipped and overflow can be undone.
 */
using System;
using KnowYourCustomer.Helpers;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Modular {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage {
        /// <summary>
        /// Raw text of the last accepted input, not the cleaned code; it stays null until the first
        /// rebuild.
        /// </summary>
        private string _previousInput;

        /// <summary>
        /// Serialises the handler body so only one rebuild of the slot row runs at a time.
        /// </summary>
        private readonly object _entryAccessCodeTextChangeLocker = new object();

        public LoginPage() {
            InitializeComponent();
        }

        private void EntryAccessCode_OnTextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e) {
            lock (_entryAccessCodeTextChangeLocker) {
                // Skips text equal to the last accepted input, such as the value written back on
                // overflow.
                if (e.NewTextValue == _previousInput) {
                    return;
                }

                var length = 6;

                // Appending an empty string turns a null new text into "", so the later calls
                // never see null.
                var input = e.NewTextValue + string.Empty;

                // Lowercase input is replaced with its uppercase form, and on this pass nothing is
                // redrawn or stored.
                if (input != input.ToUpper()) {
                    ViewModel.AccessCode = input.ToUpper();
                    return;
                }

                var accessCode = ModuleHelper.TryCleanAccessCode(input);
                // For example, seven cleaned characters exceed the limit, so the last accepted
                // text is written back.
                if (accessCode.Length > length) {
                    ViewModel.AccessCode = _previousInput;
                    return;
                }

                // The row is rebuilt from scratch on every accepted change.
                StackLayoutAccessCode.Children.Clear();

                foreach (var c in accessCode) {
                    StackLayoutAccessCode.Children.Add(new Xamarin.Forms.ContentView {
                        Content = new Xamarin.Forms.Label {
                            Margin = 0,
                            Text = Convert.ToString(c),
                            HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                            VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                        },
                        WidthRequest = 20
                    });
                }

                // Pads up to six slots with dots, e.g. "AB1" shows three labels and three dots.
                // Both the labels and the count come from the cleaned code.
                for (var i = 0; i < length - accessCode.Length; i++) {
                    StackLayoutAccessCode.Children.Add(new Xamarin.Forms.ContentView {
                        Content = new Views.Control.MyCircleView() {
                            BackgroundColor = App.ColorPrimaryDark,
                            HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                            VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                            Content = new Views.Control.MyCircleView() {
                                Margin = -4,
                                Padding = 4,
                                CornerRadius = 4,
                                BackgroundColor = App.ColorDefault
                            }
                        },
                        WidthRequest = 20
                    });
                }

                // Only accepted input reaches this point, so a rejected or lowercase entry never
                // becomes the restore value.
                _previousInput = input;
            }
        }
    }
}
