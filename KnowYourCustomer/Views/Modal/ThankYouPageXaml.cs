/*
 * Builds a modal thank-you page from a FinishModuleThankYouModel. Build creates an instance
 * through TypeHelper, then Init copies the titles, binds the page to itself and turns each text
 * entry into a styled Label added to the layout a subclass supplies. Description is read last from
 * the login module config. The back button is suppressed, and OK returns to the app root.
 */
using System;
using KnowYourCustomer.Helpers;
using TALNEVEX.Mobile.Modules;
using Xamarin.Forms;

namespace KnowYourCustomer.Views.Modal
{
    public abstract class ThankYouPageXaml : Common.XamarinForms.Platform.BaseModalPage
    {
        /// <summary>
        /// Init adds a label here for each text entry, so a subclass must return a non-null layout
        /// by the time Build calls Init.
        /// </summary>
        protected abstract StackLayout AbstractStackLayoutTexts { get; }
        private string _description;
        
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                // Description is set after BindingContext is assigned, so this notification is
                // what lets bindings show the new value.
                this.OnPropertyChanged(nameof(Description));
            }
        }


        public string TitleSub { get; set; }

        public static ThankYouPageXaml Build(FinishModuleThankYouModel thankYouModel)
        {
            var instance = TypeHelper.Create<ThankYouPageXaml>();
            instance.Init(thankYouModel);
            return instance;
        }
        private void Init(FinishModuleThankYouModel thankYouModel)
        {
            Title = thankYouModel.Title;
            TitleSub = thankYouModel.TitleSub;
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            // Binding to the page itself exposes Title, TitleSub and Description to the page's
            // bindings.
            BindingContext = this;
            if (thankYouModel.Texts != null)
            {
                var colorDark = (Color)App.Current.Resources["ColorDark"];
                foreach (var textModel in thankYouModel.Texts)
                {
                    // Null or empty text becomes a single space, so the entry still produces a
                    // label with text instead of an empty one.
                    Label label = new Label() { Text = string.IsNullOrEmpty(textModel.Text) ? " " : textModel.Text, TextColor = colorDark };
                    if (textModel.IsBold)
                    {
                        label.FontAttributes = FontAttributes.Bold;
                    }

                    if (textModel.IsLarge)
                    {
                        // Large text always gets size 22. Only Android and iOS also get the script
                        // font, and Android names it with the file#family form.
                        label.FontSize = 22;
                        string fontFamily = null;
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            fontFamily = "BRUSHSCI.ttf#Brush Script MT";
                        }
                        else if (Device.RuntimePlatform == Device.iOS)
                        {
                            fontFamily = "Brush Script MT";
                        }

                        if (!string.IsNullOrEmpty(fontFamily))
                        {
                            label.FontFamily = fontFamily;
                        }
                    }

                    if (textModel.IsCenter)
                    {
                        label.HorizontalTextAlignment = TextAlignment.Center;
                    }
                    
                    // Labels are appended in the order the model lists its texts.
                    AbstractStackLayoutTexts.Children.Add(label);
                }
            }

            ProcessDescription();
        }

        protected void ButtonOk_OnClicked(object sender, EventArgs e)
        {
            App.GoToRoot();
        }

        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        private void ProcessDescription()
        {
            // The null-conditional chain leaves Description null when the login module model or
            // its config is absent.
            Description = ModuleHelper.InitLoginModuleModel?.Config?.Description;
        }
    }
}
