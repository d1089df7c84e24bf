/*
 * Shows the closing modal of a sign-up flow, with progressing and thank-you text sections and a
 * spinning processing indicator. Build gets an instance through TypeHelper.Create and runs Init,
 * which makes a SignUpFinishViewModel the binding context and fills the subclass-supplied stack
 * layouts with labels built from the module's text models. Process hands off to the view model.
 * RotateStart and RotateStop share the _timerEnd flag to start and halt a repeating rotation of
 * the processing view.
 */
using KnowYourCustomer.Helpers;
using KnowYourCustomer.ViewModels.Modal;
using TALNEVEX.Mobile.Modules;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Common.XamarinForms.Platform;
using TALNEVEX.Mobile.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace KnowYourCustomer.Views.Modal
{
    public abstract class SignUpFinishModalPageXaml : BaseModalPage
    {
        /// <summary>
        /// Read by the RotateStart timer callback on each tick; set by RotateStart and RotateStop.
        /// </summary>
        private bool _timerEnd;
        protected SignUpFinishViewModel ViewModel;

        protected abstract StackLayout AbstractThankYouStackLayoutTexts { get; }
        protected abstract StackLayout AbstractProgressingStackLayoutTexts { get; }
        protected abstract View AbstractProcessingView { get; }

        public static SignUpFinishModalPageXaml Build(FinishModuleModel finishModuleModel, SignUpSubmitResponseModel signUpSubmitResponseModel)
        {
            var modal = TypeHelper.Create<SignUpFinishModalPageXaml>();
            modal.Init(finishModuleModel, signUpSubmitResponseModel);
            return modal;
        }

        private void Init(FinishModuleModel finishModuleModel, SignUpSubmitResponseModel signUpSubmitResponseModel)
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            BindingContext = ViewModel = new SignUpFinishViewModel(this, finishModuleModel, signUpSubmitResponseModel);

            // Each section is optional, so a missing one leaves its stack layout untouched.
            if (finishModuleModel.Progressing != null)
            {
                InitTexts(finishModuleModel.Progressing.Texts, AbstractProgressingStackLayoutTexts);

            }
            if (finishModuleModel.ThankYou != null)
            {
                InitTexts(finishModuleModel.ThankYou.Texts, AbstractThankYouStackLayoutTexts);
            }
        }

        private void InitTexts(IList<FinishModuleTextModel> texts, StackLayout stackLayout)
        {
            var darkColor = App.ColorDark;

            foreach (var textModel in texts)
            {
                // An empty entry still yields a label, holding a single space.
                var text = string.IsNullOrEmpty(textModel.Text) ? " " : textModel.Text;
                // The capture group keeps each tag as its own element, e.g. "a <x>b</x> c" gives
                // "a ", "<x>", "b", "</x>", " c".
                var parts = Regex.Split(text, "(<[^<>]*>)");
                var label = new Label
                {
                    TextColor = darkColor
                };

                // More than one part means at least one tag was found.
                if (parts.Length > 1)
                {
                    label.FormattedText = new FormattedString();
                    for (var i = 0; i < parts.Length; i++)
                    {
                        var part = parts[i];
                        if (part == ConstantHelper.HtmlStrongTag)
                        {
                            label.FormattedText.Spans.Add(new Span
                            {
                                Text = parts[i + 1],
                                FontAttributes = FontAttributes.Bold
                            });
                            // With the loop's own increment this moves past three parts: the tag,
                            // its text and the closing tag.
                            i += 2;
                        }
                        else
                        {
                            // Plain text and any tag other than the strong tag become ordinary
                            // spans, so such tags show as literal text.
                            label.FormattedText.Spans.Add(new Span
                            {
                                Text = part
                            });
                        }
                    }
                }
                else
                {
                    label.Text = text;
                }

                if (textModel.IsBold)
                {
                    label.FontAttributes = FontAttributes.Bold;
                }
                if (textModel.IsLarge)
                {
                    label.FontSize = 22;
                }
                if (textModel.IsCenter)
                {
                    label.HorizontalTextAlignment = TextAlignment.Center;
                }

                stackLayout.Children.Add(label);
            }
        }

        public void Process()
        {
            ViewModel.Process();
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so back cannot dismiss the modal.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        public void RotateStart()
        {
            _timerEnd = false;
            // Every 0.5 s the view turns a further 60 degrees over 490 ms, so each step ends just
            // before the next tick; a full turn takes 3 s.
            Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
            {
                if (_timerEnd)
                {
                    // Returning false stops the timer, so a stop takes effect on the next tick.
                    return false;
                }
                Device.BeginInvokeOnMainThread(() =>
               {
                   AbstractProcessingView.RotateTo(AbstractProcessingView.Rotation - 60, 490, Easing.Linear);
               });
                return true;
            });
        }

        public void RotateStop()
        {
            _timerEnd = true;
            // Puts the view back to its starting angle.
            AbstractProcessingView.Rotation = 0;
        }
    }
}
