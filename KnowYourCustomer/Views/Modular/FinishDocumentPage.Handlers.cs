/*
 * Handles the events of a page that finishes a document step. It shows and hides overlays for
 * image and video display, acceptable document types, additional help and a terms popup, and it
 * drives an identity-verification animation. RefreshTip may open a tip overlay before a capture.
 * When it does, it stores the upload control in _tipMyDocumentUpload, and the tip's close button
 * later starts the photo or video capture on that control. WaitBeforeFinish polls the upload and
 * status controls until none is in progress. CacheSave and RefreshData pass the call on to those
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.XamarinForms.Platform;
using Common.XamarinForms.Toolkit;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Models;
using KnowYourCustomer.ViewModels.Wizard;
using KnowYourCustomer.Views.Control;
using KnowYourCustomer.Views.Modal;
using TALNEVEX.Mobile.Core;
using TALNEVEX.Mobile.Modules;
using Xamarin.Forms;

namespace KnowYourCustomer.Views.Modular
{
    public partial class FinishDocumentPage : FinishDocumentPageXaml
    {
        /// <summary>
        /// Both lists are checked again on every pass, so a status that changes during the wait is
        /// seen. If nothing is in progress, it returns at once. Cancelling the token makes
        /// Task.Delay throw TaskCanceledException out of this method.
        /// </summary>
        private async Task WaitBeforeFinish(CancellationToken cancelToken)
        {
            while (_myDocumentUploads.Any(x => x.Status == CommonStatus.InProgress) || _commonStatusControls.Any(x => x.ViewModel.CommonStatus == CommonStatus.InProgress))
            {
                await Task.Delay(1000, cancelToken);
            }
        }

        private void SwitchDoesAgreeTerms_OnToggled(object sender, bool isChecked)
        {
            ViewModel.DoesAgreeTerms = isChecked;
        }

        /// <summary>
        /// The header stack is cleared first so that repeated calls leave exactly one progress
        /// header.
        /// </summary>
        public override void AddProgressHeader(IList<int> all, int current)
        {
            StackLayoutProgressHeader.Children.Clear();

            StackLayoutProgressHeader.Children.Add(MyProgressHeaderWithNavXaml.Build(this, all, current, ViewModel.Title));
        }

        /// <summary>
        /// Closing the image overlay also halts the shared VideoPlayer, with autoplay turned off
        /// before Stop.
        /// </summary>
        private void ImageDisplay_OnTapped(object sender, EventArgs e)
        {
            ContentViewImageDisplay.IsVisible = false;

            VideoPlayer.AutoPlay = false;
            VideoPlayer.Stop();
        }

        /// <summary>
        /// Only the container is hidden here; this handler does not stop VideoPlayer.
        /// </summary>
        private void ImageVideoClose_OnTapped(object sender, EventArgs e)
        {
            ContentViewVideoDisplay.IsVisible = false;
        }

        private void ButtonCloseAcceptableDocumentTypes_OnClicked(object sender, EventArgs e)
        {
            ContentViewAcceptableDocumentTypes.IsVisible = false;
        }

        private void ButtonAcceptableDocumentTypes_OnClicked(object sender, EventArgs e)
        {
            ContentViewAcceptableDocumentTypes.IsVisible = true;
        }

        /// <summary>
        /// Shows the in-progress state: the default style plays an animated gif in a web view, and
        /// other styles spin the loop image. The spinning continues until
        /// IdentityVerifyAnimationConfirmed calls RotateStop.
        /// </summary>
        public void IdentityVerifyAnimationConfirming(string messageKey)
        {
            WebViewIdentityVerify.Source = EncapsulateWebViewSource("identity_verifying.gif");
            LabelIdentityVerify.Text = TranslateExtension.Translate(messageKey);

            if (App.IsDefaultStyle)
            {
                WebViewIdentityVerify.IsVisible = true;
            }
            else
            {
                ImageIdentityVerifyLoop.IsVisible = true;
                RotateStart(ImageIdentityVerifyLoop);
            }

            ImageIdentityVerifyDone.IsVisible = false;
            ScrollViewIdentityVerify.IsVisible = true;
        }

        /// <summary>
        /// Branches on the same App.IsDefaultStyle as the confirming step, so it hides whichever
        /// element that step showed and stops the spin in the non-default style.
        /// </summary>
        public void IdentityVerifyAnimationConfirmed()
        {
            if (App.IsDefaultStyle)
            {
                WebViewIdentityVerify.IsVisible = false;
            }
            else
            {
                RotateStop(ImageIdentityVerifyLoop);
                ImageIdentityVerifyLoop.IsVisible = false;
            }

            ImageIdentityVerifyDone.IsVisible = true;
            LabelIdentityVerify.Text = TranslateExtension.Translate("MessageIdentityPhotoConfirmed");
            ScrollViewIdentityVerify.IsVisible = true;
        }

        /// <summary>
        /// Hides only the outer scroll view and leaves the inner elements and any rotation timer as
        /// they are.
        /// </summary>
        public void IdentityVerifyAnimationHide()
        {
            ScrollViewIdentityVerify.IsVisible = false;
        }

        /// <summary>
        /// Returns false when a tip overlay was opened, which defers the capture to that overlay's
        /// close button. Returns true when the caller can go on directly. A teleprompter video
        /// module without ConsentTextModel returns true and sets nothing.
        /// </summary>
        public bool RefreshTip(PhotoViewModel viewModel, MyDocumentUploadXaml myDocumentUpload)
        {
            if (!(viewModel.ModuleModel is DocumentUploadTelePrompterVideoModuleModel model))
            {
                // The camera setting control is shown unless auto-crop is disabled in the app
                // config.
                MyCameraSetting.IsVisible = !App.MyConfig.CameraAutoCropDisable;
                MyCameraSetting.Refresh();

                ContentViewTip.BindingContext = viewModel;

                if (viewModel.HasDescriptiveTextHtml)
                {
                    if (!string.IsNullOrEmpty(viewModel.ExplanationImagePath))
                    {
                        // new Uri throws UriFormatException if ExplanationImagePath is not an
                        // absolute URI.
                        ImageExplanation.Source = ImageSource.FromUri(new Uri(viewModel.ExplanationImagePath));
                    }

                    WebViewDescriptiveTextHtml.Source = EncapsulateWebViewSourceForHtml(viewModel.DescriptiveTextHtml);

                    if (!string.IsNullOrEmpty(viewModel.AdditionalHelpHtml))
                    {
                        WebViewAdditionalHelpHtml.Source = EncapsulateWebViewSourceForHtml(viewModel.AdditionalHelpHtml);
                    }

                    // The photo tip overlay opens only for page types not starting with "selfie"
                    // (case ignored) and only when App.IsLorvara. Other cases fall through and return
                    // true even though the tip content was set.
                    if (!viewModel.PageType.StartsWithIgnoreCase(ModuleHelper.TypeSelfie) && App.IsLorvara)
                    {
                        _tipMyDocumentUpload = myDocumentUpload;

                        ContentViewTip.IsVisible = true;
                        ImageSelfie.IsVisible = false;
                        ImageExplanation.IsVisible = false;

                        return false;
                    }
                }
            }
            else if (model.ConsentTextModel != null)
            {
                ContentViewTipVideo.BindingContext = viewModel;

                // Clearing the existing spans stops repeated calls from appending the consent text
                // twice.
                LabelTipVideo.FormattedText.Spans.Clear();

                foreach (var item in model.ConsentTextModel.TextItemModels)
                {
                    var span = new Span { Text = item.Text };

                    // Bold items are drawn bold in ColorInfo, and all other items in ColorDark.
                    if (item.IsBold)
                    {
                        span.FontAttributes = FontAttributes.Bold;
                        span.TextColor = App.ColorInfo;
                    }
                    else
                    {
                        span.TextColor = App.ColorDark;
                    }

                    LabelTipVideo.FormattedText.Spans.Add(span);
                }

                // Stored so that ButtonCloseTipVideo_OnClicked can start the video capture on this
                // control.
                _tipMyDocumentUpload = myDocumentUpload;

                ContentViewTipVideo.IsVisible = true;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Every 0.5 s tick rotates the view 60 degrees counter-clockwise over 490 ms, just inside
        /// the tick interval. Six ticks make a full turn in 3 s (0, -60, … -360). The timer stops
        /// at the first tick after _timeEnd becomes true, because returning false ends
        /// Device.StartTimer.
        /// </summary>
        private void RotateStart(View view)
        {
            _timeEnd = false;
            const double degree = 60.0;

            Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
            {
                if (_timeEnd)
                {
                    return false;
                }

                Device.BeginInvokeOnMainThread(() => view.RotateTo(view.Rotation - degree, 490, Easing.Linear));
                return true;
            });
        }

        /// <summary>
        /// The flag ends the running timer at its next tick, and the rotation snaps back to 0.
        /// </summary>
        private void RotateStop(View view)
        {
            _timeEnd = true;

            view.Rotation = 0d;
        }

        private void ButtonHelp_OnClicked(object sender, EventArgs e)
        {
            ScrollViewAdditionalHelpHtml.IsVisible = true;
        }

        private void ButtonHelpOk_OnClicked(object sender, EventArgs e)
        {
            ScrollViewAdditionalHelpHtml.IsVisible = false;
        }

        /// <summary>
        /// Wraps an HTML fragment in a page with zero margins and Arial, and centres it vertically
        /// in a 14px-font table cell 200px high. In the interpolated verbatim string, {{ and }}
        /// produce literal braces and "" produces a quote. The fragment is inserted as is. Relative
        /// references resolve against the base URL from the platform's IBaseUrl service.
        /// </summary>
        private static HtmlWebViewSource EncapsulateWebViewSourceForHtml(string html)
        {
            var source = $@"
<html>
<head>
    <meta charset='utf-8' />
    <style type='text/css'>
        html, body, p, table{{ padding: 0; margin: 0; font-family: 'Arial'; }}
        ul{{ padding: 0 0 0 15px; margin:0; }}
        table{{ width: 100%; }}
        p{{ padding: 2px 0;}}
    </style>
</head>
<body>
<table border='0' cellpadding='0' cellspacing='0'>
    <tr>
        <td valign='middle' style='height: 200px; font-size: 14px; font-family: ""Arial"";'>{html}</td>
    </tr>
</table>
</body>
</html>";

            return new HtmlWebViewSource
            {
                BaseUrl = DependencyService.Get<IBaseUrl>().Get(),
                Html = source
            };
        }

        /// <summary>
        /// Hides the tip, then starts capture on the control that RefreshTip stored.
        /// </summary>
        private async void ButtonCloseTip_OnClicked(object sender, EventArgs e)
        {
            ContentViewTip.IsVisible = false;
            await _tipMyDocumentUpload.TakeCameraPhotoOrOpenLibrary();
        }

        /// <summary>
        /// Builds a page with no margin that contains only the named image, resolved against the
        /// platform base URL; for example, identity_verifying.gif.
        /// </summary>
        private static HtmlWebViewSource EncapsulateWebViewSource(string img)
        {
            return new HtmlWebViewSource
            {
                BaseUrl = DependencyService.Get<IBaseUrl>().Get(),
                Html = $"<html style='margin:0; padding:0;'><body style='margin:0; padding:0;'><img src='{img}' /></body></html>"
            };
        }

        /// <summary>
        /// The sender's enabled state is toggled before and after the awaited TakeVideo call, so it
        /// returns to its starting state once the capture completes.
        /// </summary>
        private async void ButtonCloseTipVideo_OnClicked(object sender, EventArgs e)
        {
            DeviceHelper.ToggleEnabled(sender);

            ContentViewTipVideo.IsVisible = false;
            await _tipMyDocumentUpload.TakeVideo(null, true);

            DeviceHelper.ToggleEnabled(sender);
        }

        /// <summary>
        /// Saves one at a time, each awaited before the next: first every upload control, then
        /// every status control's view model with a null argument.
        /// </summary>
        public override async Task CacheSave()
        {
            foreach (var myDocumentUpload in _myDocumentUploads)
            {
                await myDocumentUpload.CacheSave();
            }

            foreach (var viewModel in _commonStatusControls.Select(x => x.ViewModel))
            {
                await viewModel.CacheSave(null);
            }
        }

        /// <summary>
        /// The base refresh completes first, then each upload control's RefreshData is called
        /// without await.
        /// </summary>
        public override async Task RefreshData()
        {
            await base.RefreshData();

            foreach (var myDocumentUpload in _myDocumentUploads)
            {
                myDocumentUpload.RefreshData();
            }
        }

        /// <summary>
        /// If module validation fails, the popup does not open. The content is built only while the
        /// stack is empty, so later opens reuse it. Each inner list becomes one paragraph label.
        /// </summary>
        private async void ButtonPopupTermAndConditionOpen_OnClicked(object sender, EventArgs e)
        {
            if (!await ValidateModules()) return;

            if (StackLayoutPopupTermAndCondition.Children.Count == 0)
            {
                LabelPopupTermAndCondition.Text = ViewModel.ModuleModel.PopupTermAndCondtionTitle;
                LabelPopupTermAndConditionTitle.Text = ModuleHelper.CurrentMobileConfigDto.JourneyName;

                if (ViewModel.ModuleModel.TermAndCondtionTexts != null)
                {
                    var colorDark = (Color)Application.Current.Resources["ColorDark"];
                    var colorPrimary = (Color)Application.Current.Resources["ColorPrimary"];

                    foreach (var textModels in ViewModel.ModuleModel.TermAndCondtionTexts)
                    {
                        if (textModels != null)
                        {
                            var label = new Label();

                            // Only the first item decides whether a bullet is drawn. An empty list
                            // gives false and an empty formatted label.
                            var isBullet = textModels.FirstOrDefault()?.IsBullet ?? false;

                            // A list holding a single blank item, such as [" "], becomes an
                            // 8-pixel spacer instead of text.
                            if (textModels.Count == 1 && string.IsNullOrWhiteSpace(textModels[0].Text))
                            {
                                label.HeightRequest = 8;
                            }
                            else
                            {
                                label.FormattedText = new FormattedString();

                                foreach (var textModel in textModels)
                                {
                                    var span = new Span { Text = textModel.Text };

                                    if (string.IsNullOrEmpty(textModel.Uri))
                                    {
                                        span.TextColor = colorDark;
                                    }
                                    else
                                    {
                                        span.TextColor = colorPrimary;

                                        // Spans with a Uri are coloured with the primary colour
                                        // and open UriPreviewPage modally when tapped. Each lambda
                                        // captures its own textModel, because foreach gives a
                                        // fresh variable on every iteration.
                                        span.GestureRecognizers.Add(new TapGestureRecognizer
                                        {
                                            Command = new Command(async () =>
                                            {
                                                await Navigation.PushModalAsync(new UriPreviewPage(textModel.Uri));
                                            })
                                        });
                                    }

                                    label.FormattedText.Spans.Add(span);
                                }
                            }

                            if (isBullet)
                            {
                                var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

                                stackLayout.Children.Add(new Label { Text = "•", TextColor = colorDark });
                                stackLayout.Children.Add(label);

                                StackLayoutPopupTermAndCondition.Children.Add(stackLayout);
                            }
                            else
                            {
                                StackLayoutPopupTermAndCondition.Children.Add(label);
                            }
                        }
                    }
                }
            }

            ScrollViewPopupTermAndCondition.IsVisible = true;
        }

        private void PopupTermAndConditionBackIcon_OnTapped(object sender, EventArgs e)
        {
            ScrollViewPopupTermAndCondition.IsVisible = false;
        }

        /// <summary>
        /// While the terms popup is visible, back only closes it and returning true consumes the
        /// press. Otherwise the base handling runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (ScrollViewPopupTermAndCondition.IsVisible)
            {
                ScrollViewPopupTermAndCondition.IsVisible = false;

                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
