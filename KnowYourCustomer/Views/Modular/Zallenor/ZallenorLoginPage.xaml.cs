/*
 * Plays an intro animation, then shows the description and the access-code entry, and draws the
 * typed code as a row of six circles. Init sets the description text, awaits Animate, and only
 * then calls the base Init. Each text change in the entry is handled under a lock. Lowercase or
 * over-long input is written back to ViewModel.AccessCode and the handler returns without
 * redrawing. Other input rebuilds the circle row and is remembered in _previousInput.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using KnowYourCustomer.Helpers;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace KnowYourCustomer.Views.Modular.Zallenor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZallenorLoginPage
    {
        #region Fields

        /// <summary>
        /// Last input the circle row was drawn for. It is used to skip events that bring no change
        /// and to restore the code when the cleaned input is too long.
        /// </summary>
        private string _previousInput;

        #endregion

        #region Constructors

        public ZallenorLoginPage()
        {
            // Needed due to xaml
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Makes whole handler runs take turns, so _previousInput and the circle row are never
        /// rebuilt by two runs at once.
        /// </summary>
        private readonly object _entryAccessCodeTextChangeLocker = new object();

        public override async Task Init()
        {
            LabelDescription.Text = "You are downloading this app for the purpose of investor verification on the ZalleNor (www.zallenor.example) and/or quaredex (www.quaredex.example) platform";

            // Awaiting here means base initialization starts only after the whole reveal sequence
            // has finished.
            await Animate();

            await base.Init();
        }

        private async Task Animate()
        {
            // Sizes are read when the animation starts, so the layout must already have real
            // dimensions. With width 300, height 400 and a 100×100 image, the first view moves to
            // (200, 150) and the second to (100, 50).
            var width = AbsoluteLayoutAnimation.Width;
            var height = AbsoluteLayoutAnimation.Height;
            var imageWidth = ImageAnimation1.Width;
            var imageHeight = ImageAnimation1.Height;
            const uint time = 500;

            await ContentViewAnimation1.LayoutTo(
                new Rectangle(
                    (width + imageWidth) / 2.0,
                    (height - imageHeight) / 2.0,
                    imageWidth,
                    imageHeight),
                time * 2,
                Easing.SinOut);
            await ContentViewAnimation2.LayoutTo(
                new Rectangle(
                    (width - imageWidth) / 2.0,
                    (height - imageHeight) / 2.0 - imageHeight,
                    imageWidth,
                    imageHeight),
                time * 2,
                Easing.SinOut);

            // The moving pieces are hidden once both one-second moves have finished, before the
            // logos appear.
            ContentViewAnimation1.IsVisible = false;
            ContentViewAnimation2.IsVisible = false;
            ImageAnimation1.IsVisible = false;
            ImageAnimation2.IsVisible = false;

            await ImageLogoH.FadeTo(1, time, Easing.SinOut);
            // Sets the final opacity directly as well, so the logo stays visible once the fade has
            // ended.
            ImageLogoH.Opacity = 1;

            await ImageLogoH2.ScaleTo(1, time, Easing.SinOut);
            // The second logo only gets full opacity after its scale animation completes.
            ImageLogoH2.Opacity = 1;

            // The description and the code entry fade in together, not one after the other.
            await Task.WhenAll(
                LabelDescription.FadeTo(1, time, Easing.SinOut),
                ContentViewAccessCode.FadeTo(1, time, Easing.SinOut));
            LabelDescription.Opacity = 1;
            ContentViewAccessCode.Opacity = 1;
        }

        private void EntryAccessCode_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            lock (_entryAccessCodeTextChangeLocker)
            {
                // Return if there is no change
                if (e.NewTextValue == _previousInput)
                {
                    return;
                }

                const int outputLength = 6;

                // Appending an empty string turns a null NewTextValue into "", so the calls below
                // never get null.
                var input = e.NewTextValue + string.Empty;

                // Lowercase input is replaced by its uppercase form, and no circles are drawn on
                // this pass.
                if (input != input.ToUpper())
                {
                    ViewModel.AccessCode = input.ToUpper();
                    return;
                }

                var cleanedInput = ModuleHelper.TryCleanAccessCode(input);
                // If the cleaned code is longer than six characters, the previous input is
                // restored and the current circles are kept.
                if (cleanedInput.Length > outputLength)
                {
                    ViewModel.AccessCode = _previousInput;
                    return;
                }

                // Rebuilds the row from scratch. For a cleaned code of "AB1" this gives three
                // lettered circles followed by three empty ones, six in total.
                StackLayoutAccessCode.Children.Clear();
                foreach (var character in cleanedInput)
                {
                    StackLayoutAccessCode.Children.Add(
                        new ContentView
                        {
                            Content = new Control.MyCircleView
                            {
                                Margin = new Thickness(4, 0, 4, 0),
                                BackgroundColor = App.ColorDefault,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                Padding = new Thickness(16),
                                CornerRadius = 16,
                                Content = new ContentView
                                {
                                    Content = new Label
                                    {
                                        Margin = new Thickness(0),
                                        Text = Convert.ToString(character),
                                        HorizontalOptions = LayoutOptions.Center,
                                        VerticalOptions = LayoutOptions.Center
                                    },
                                    Margin = new Thickness(-10),
                                    WidthRequest = 20,
                                    HeightRequest = 20,
                                    Padding = new Thickness(0)
                                }
                            },
                            WidthRequest = 40
                        });
                }

                for (var i = 0; i < outputLength - cleanedInput.Length; i++)
                {
                    StackLayoutAccessCode.Children.Add(
                        new ContentView
                        {
                            Content = new Control.MyCircleView
                            {
                                Margin = new Thickness(4, 0, 4, 0),
                                BackgroundColor = App.ColorDefault,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                Padding = new Thickness(16),
                                CornerRadius = 16
                            },
                            WidthRequest = 40
                        });
                }

                // Stores the raw uppercase input, not the cleaned one, because the no-change check
                // compares it with the raw NewTextValue.
                _previousInput = input;
            }
        }

        #endregion
    }
}
