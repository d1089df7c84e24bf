/*
 * Builds the login page's terms-and-conditions area and reacts to edits of the access code.
 * ProcessTermsAndConditions turns each configured row of text parts into a horizontal line of
 * labels, and linked parts open their URI in a modal preview. Each access code change trims the
 * code, derives the environment from it and performs login init once, which loads the description
 * and whether a date of birth is required. It then fetches a new additional logo whenever the
 * first two characters of the cleaned code change. The LoginInitPerforming and LoginInitPerformed
 * flags and _additionalLogoHint carry this state between edits.
 */
using System;
using KnowYourCustomer.Businesses;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Views.Modal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Modular.LORVARA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LorvaraLoginPage
    {
        /// <summary>
        /// Last two-character prefix used for the logo lookup; it starts null, so the first valid
        /// prefix always triggers a lookup.
        /// </summary>
        private string _additionalLogoHint;

        public LorvaraLoginPage()
        {
            InitializeComponent();
        }

        protected override void ProcessTermsAndConditions(TALNEVEX.Mobile.Modules.LoginModuleModel moduleModel)
        {
            if (moduleModel.Config?.TermAndCondtionTexts != null)
            {
                var colorDark = (Color)Application.Current.Resources["ColorDark"];
                var colorPrimary = (Color)Application.Current.Resources["ColorPrimary"];

                // The 360 width threshold picks 10 instead of 12 for the terms font and also
                // shrinks LabelDescription below.
                var isSmallScreen = Width < 360;

                foreach (var textModels in moduleModel.Config.TermAndCondtionTexts)
                {
                    if (textModels == null) continue;

                    var stackLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 0,
                        Margin = 0,
                        Padding = 0
                    };

                    // A row whose only part has blank text is rendered as an empty 8-unit-high
                    // spacer instead of a label.
                    if (textModels.Count == 1 && string.IsNullOrWhiteSpace(textModels[0].Text))
                    {
                        stackLayout.HeightRequest = 8;
                    }
                    else
                    {
                        foreach (var textModel in textModels)
                        {
                            var label = new Label
                            {
                                Text = textModel.Text,
                                FontSize = (isSmallScreen ? 10 : 12)
                            };
                            if (string.IsNullOrEmpty(textModel.Uri))
                            {
                                label.TextColor = colorDark;
                            }
                            else
                            {
                                label.TextColor = colorPrimary;
                                // Each label's command captures its own textModel, so tapping
                                // opens the URI of that part.
                                label.GestureRecognizers.Add(new TapGestureRecognizer
                                {
                                    Command = new Command(async () =>
                                    {
                                        await Navigation.PushModalAsync(new UriPreviewPage(textModel.Uri));
                                    })
                                });
                            }

                            stackLayout.Children.Add(label);
                        }
                    }

                    StackLayoutTermAndCondtionTexts.Children.Add(stackLayout);
                }

                if (isSmallScreen)
                {
                    LabelDescription.FontSize = 10;
                }
            }
        }

        private async void EntryAccessCode_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Changes that arrive while a previous one is still awaiting are dropped, not queued.
            if (LoginInitPerforming) return;

            LoginInitPerforming = true;

            if (ViewModel.AccessCode != null)
            {
                ViewModel.AccessCode = ViewModel.AccessCode.Trim();
            }

            try
            {
                // The environment is recomputed from the trimmed code on every accepted change,
                // before any network call.
                ViewModel.Environment = BaseBusiness.EndPointKey(ViewModel.AccessCode);

                // Login init runs at most once per page; after it succeeds, later code changes do
                // not repeat it.
                if (!LoginInitPerformed)
                {
                    var customerIdentifier = App.MyConfig?.CustomerIdentifier;
                    // Init waits until both a customer identifier and a non-empty code exist;
                    // until then each change retries.
                    if (!string.IsNullOrEmpty(customerIdentifier) &&
                        !string.IsNullOrEmpty(ViewModel.AccessCode))
                    {
                        var loginInitRespone = await IdentityBusiness.LoginInit(customerIdentifier, ViewModel.AccessCode);
                        ProcessDescription(loginInitRespone.Config?.Description);
                        ViewModel.RequireDateOfBirth = loginInitRespone.Config?.RequireDateOfBirth ?? false;
                        LoginInitPerformed = true;
                    }
                }
                
                // For example, a cleaned code "XY12" sets the hint "XY", typing "XY123" skips the
                // lookup, and "XZ" triggers a new one.
                if (CheckAdditionalLogoHintChange(ViewModel.AccessCode))
                {
                    var additionalLogoName = await IdentityBusiness.FindAdditionalLogo(_additionalLogoHint, ViewModel.AccessCode);
                    ImageAdditionalLogo.Source = !string.IsNullOrEmpty(additionalLogoName)
                        ? ImageSource.FromUri(new Uri(ModuleHelper.TryConcateImagePath(ViewModel.AccessCode, additionalLogoName)))
                        : null;
                    // Opacity hides the logo without changing the layout when no logo name is
                    // found.
                    ImageAdditionalLogo.Opacity = ImageAdditionalLogo.Source != null ? 1 : 0;
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogError(exception);
                await NotifyHelper.TryNotifyError();
            }

            // Cleared after the try/catch so a failed change still lets the next edit proceed.
            LoginInitPerforming = false;
        }

        private bool CheckAdditionalLogoHintChange(string accessCode)
        {
            var cleanAccessCode = ModuleHelper.TryCleanAccessCode(accessCode);
            // Codes whose cleaned form is null or shorter than two characters return false and
            // leave the stored hint unchanged.
            if (cleanAccessCode?.Length >= 2)
            {
                var hint = cleanAccessCode.Substring(0, 2);
                if (hint != _additionalLogoHint)
                {
                    _additionalLogoHint = hint;
                    return true;
                }
            }

            return false;
        }
    }
}
