/*
 * Lets the user capture or pick a photo for one wizard step, shows it, and on Next packages and
 * submits it or, for photo-ID steps that verify immediately, uploads and verifies it behind an
 * animated overlay. The take and pick handlers set _mediaFile and save a ConfirmNeeded status for
 * photo-ID pages. The Next handler reads _mediaFile and the saved status through WizardBusiness to
 * choose between confirming, offering a retry and advancing. User actions are bracketed by
 * ProcessStart and ProcessEnd, and verification also disables app navigation until it finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Businesses;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Models;

using Common.XamarinForms.Platform;
using KnowYourCustomer.Infrastructure.AppResources;
using TALNEVEX.Mobile.Core;
using TALNEVEX.Mobile.Core.Models;
using Common.XamarinForms.Toolkit;

namespace KnowYourCustomer.Views.Modular
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoPage : PhotoPageXaml
    {
        /// <summary>
        /// When auto-crop is turned off in the app configuration, the camera setting control is
        /// hidden for the page's whole lifetime.
        /// </summary>
        public PhotoPage()
        {
            InitializeComponent();

            if (App.MyConfig.CameraAutoCropDisable)
            {
                this.MyCameraSetting.IsVisible = false;
            }
        }

        /// <summary>
        /// Shows a photo already held by the view model, such as one from an earlier visit, without
        /// setting _mediaFile, so the Next handler does not package that photo again.
        /// </summary>
        public void Init()
        {
            //image
            if (this.ViewModel.Photo != null)
            {
                this.ImagePhoto.Source = this.ViewModel.Photo;
            }
        }

        /// <summary>
        /// Created fresh for each verification run, with its token passed to the upload-and-verify
        /// call, and set back to null after the run on every path that reaches the end.
        /// </summary>
        CancellationTokenSource _cancelTokenSource;
        /// <summary>
        /// Name of the photo captured or picked in this page instance, which FilePathGet turns into
        /// a path; it stays null until a take or pick succeeds.
        /// </summary>
        string _mediaFile;
        readonly DocumentBusiness _documentBusiness = new DocumentBusiness();

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The camera setting control is refreshed every time the page appears, not only on
            // first display.
            this.MyCameraSetting.Refresh();

            // The explanation image and the help HTML are loaded only when the module has
            // descriptive text, and each is also skipped when its own value is empty.
            if (ViewModel.HasDescriptiveTextHtml)
            {
                if (!string.IsNullOrEmpty(ViewModel.ExplanationImagePath))
                {
                    this.ImageExplanation.Source = ImageSource.FromUri(new Uri(this.ViewModel.ExplanationImagePath));
                }
                this.WebViewDescriptiveTextHtml.Source = EncapsulateWebViewSourceForHtml(ViewModel.DescriptiveTextHtml);
                if (!string.IsNullOrEmpty(ViewModel.AdditionalHelpHtml))
                {
                    this.WebViewAdditionalHelpHtml.Source = EncapsulateWebViewSourceForHtml(ViewModel.AdditionalHelpHtml);
                }
            }

            //SkipPage
            this.ViewModel.EnableNext = this.ViewModel.EnableNext || this.ViewModel.ModuleModel.IsSkipable;
        }

        /// <summary>
        /// True when the view model reports data from earlier or a new file exists in this page
        /// instance, so a returning user can advance without taking a photo again.
        /// </summary>
        private bool CheckDataFilled()
        {
            return this.ViewModel.DataAlreadyFilled || this._mediaFile != null;
        }

        bool CheckNeedSign()
        {
            return ViewModel.ModuleModel.Config.NeedSign;
        }

        /// <summary>
        /// Captures a new photo with the camera, records it against the access code and page type,
        /// and previews it.
        /// </summary>
        private async void ButtonTake_OnClicked(object sender, EventArgs e)
        {
            this.ProcessStart(sender);

            //get file name concate
            string fileFullName = this.FileNameConcate();

            // Selfie pages request the front camera; the size limit comes from CheckMax, so a
            // module MaxLength of 0 falls back to the per-type default.
            if (await PhotoHelper.Take(fileFullName, this.CheckIsFront(), this.CheckMax()))
            {
                ModuleHelper.ImproveUploadDocumentReset(ViewModel.PageType);

                await this.WizardBusiness.InfoPhotoSave(this.ViewModel.AccessCode, this.ViewModel.PageType);

                if (this.CheckIsPhotoId())
                {
                    // Photo-ID pages are marked ConfirmNeeded so the next Next press runs
                    // verification, even if an earlier photo was already confirmed.
                    await this.WizardBusiness.InfoPhotoStatusSave(ViewModel.AccessCode, ViewModel.PageType, PhotoStatus.ConfirmNeeded.ToString());
                }

                _mediaFile = fileFullName;
                // The source is cleared before it is reassigned so the control reloads the file
                // even when the new path equals the previous one.
                this.ImagePhoto.Source = null;

                this.ImagePhoto.Source = ImageSource.FromFile(this.WizardBusiness.FilePathGet(_mediaFile));
            }

            // Both flags are only ever switched on here; a cancelled or failed capture leaves them
            // as they were.
            this.ViewModel.EnableNext = this.ViewModel.EnableNext || _mediaFile != null;
            this.ViewModel.DataAlreadyFilled = this.ViewModel.DataAlreadyFilled || _mediaFile != null;

            this.ProcessEnd(sender);
        }

        /// <summary>
        /// Packages a photo taken in this session, then uses the saved photo status to confirm,
        /// offer a retry or simply advance.
        /// </summary>
        private async void ButtonNext_OnClicked(object sender, EventArgs e)
        {
            //if data ready
            QualityCheckModel qualityCheckModel = null;
            // Packaging runs only for a photo from this page instance, not for data filled on an
            // earlier visit.
            if (CheckDataFilled() && _mediaFile != null)
            {
                this.CommonActivityIndicatorShow();

                //check location
                bool? isLocationAuthorized = await PermissionHelper.CheckLocation();
                bool locationEnabled = true;
                // An unknown location permission ends the handler; a denial asks the user and, if
                // they agree, continues with location turned off in the quality check.
                if (!isLocationAuthorized.HasValue)
                {
                    this.ProcessEnd(sender, false);
                    return;
                }
                else if (false == isLocationAuthorized)
                {
                    if (!await NotifyHelper.TryNotifyYesOrNo(nameof(AppResource.MessageErrorNoLocation), null, null))
                    {
                        this.ProcessEnd(sender, false);
                        return;
                    }
                    locationEnabled = false;
                }
                qualityCheckModel = await QualityCheckHelper.BuildDefault(locationEnabled);

                //package submit
                await ModuleHelper.ProcessPackage(WizardBusiness, _documentBusiness, ViewModel.AccessCode, qualityCheckModel);

                this.CommonActivityIndicatorHide();
            }

            // The status is read after packaging, so it reflects any take or pick made just
            // before.
            string infoPhotoStatus = await this.WizardBusiness.InfoPhotoStatusGet(ViewModel.AccessCode, ViewModel.PageType);
            bool verifyIdentificationImmediately = ViewModel.ModuleModel.Config.VerifyIdentificationImmediately;

            // With immediate verification, ConfirmNeeded goes straight to confirmation, and any
            // other non-empty status that is not Confirmed, such as ConfirmFailed, asks whether to
            // retry; an empty status, a Confirmed status or verification turned off simply
            // advances.
            if (PhotoStatus.ConfirmNeeded.ToString().EqualsIngoreCase(infoPhotoStatus) && verifyIdentificationImmediately)
            {
                //confirm first
                await this.ProcessConfirm(sender);
            }
            else
            {
                //reconfirm if failed
                if (verifyIdentificationImmediately && !string.IsNullOrEmpty(infoPhotoStatus)
                    && !PhotoStatus.Confirmed.ToString().EqualsIngoreCase(infoPhotoStatus))
                {
                    bool res = await NotifyHelper.TryNotifyYesOrNo(nameof(AppResource.MessageIdentityPhotoTryAgain), null, null);
                    if (res)
                    {
                        await this.ProcessConfirm(sender);
                    }
                    else
                    {
                        this.ProcessStart(sender);
                        await ModuleHelper.Next(this.WizardBusiness, this.ViewModel.PageType, null, this.CheckDataFilled());
                        this.ProcessEnd(sender);
                    }
                }
                else
                {
                    this.ProcessStart(sender);
                    await ModuleHelper.Next(this.WizardBusiness, this.ViewModel.PageType, null, this.CheckDataFilled());
                    this.ProcessEnd(sender);
                }
                // Reached only after the non-confirmation branches; a background submit starts
                // when no photo GUID is stored for this page type and a new file exists, and it is
                // not awaited here.
                if (!ModuleHelper.PhotoGuidCheckExist(ViewModel.PageType) && CheckDataFilled() && _mediaFile != null)
                {
                    // Because this condition matches the packaging one, qualityCheckModel is
                    // always built by this point, since the packaging block's early returns leave
                    // the handler.
                    var model = new DocumentSubmitModel
                    {
                        AccessCode = ViewModel.AccessCode,
                        ModuleIdentifier = ViewModel.PageType,
                        Guid = System.Guid.NewGuid().ToString(),
                        PackageId = ModuleHelper.CurrentPackageId,
                        NeedSign = this.CheckNeedSign(),
                        FileName = _mediaFile,
                        Name = ViewModel.ModuleModel.Name ?? ViewModel.ModuleModel.Title,
                        QualityCheckModel = qualityCheckModel,
                        CaseStepId = ViewModel.ModuleModel.CaseStepId,
                        Config = ViewModel.ModuleModel.Config,
                    };
                    ModuleHelper.DocumentSubmitStart(WizardBusiness, _documentBusiness, model);
                }
            }
        }

        /// <summary>
        /// Verifies the identity photo with the server. It persists Confirmed or ConfirmFailed for
        /// photo-ID pages and advances the wizard only on success.
        /// </summary>
        async Task ProcessConfirm(object sender)
        {
            this.ProcessStart(sender);

            // Navigation stays disabled for the whole run; every exit path, including the early
            // location returns, turns it back on.
            App.NavigationDisable();

            this.IdentityVerifyAnimationConfirming();

            //confirm
            BaseResponseModel resModel = null;

            this._cancelTokenSource = new CancellationTokenSource();

            try
            {
                QualityCheckModel qualityCheckModel = null;
                // Without filled data no quality check is built, and null is passed to the
                // upload-and-verify call.
                if (CheckDataFilled())
                {
                    //check location
                    bool locationEnabled = true;
                    bool? isLocationAuthorized = await PermissionHelper.CheckLocation();
                    if (!isLocationAuthorized.HasValue)
                    {
                        // An early exit must undo everything set up above: hide the overlay, turn
                        // navigation back on and end the process.
                        this.IdentityVerifyAnimationHide();
                        App.NavigationEnable();
                        this.ProcessEnd(sender, false);
                        return;
                    }
                    else if (false == isLocationAuthorized)
                    {
                        if (!await NotifyHelper.TryNotifyYesOrNo(nameof(AppResource.MessageErrorNoLocation), null, null))
                        {
                            this.IdentityVerifyAnimationHide();
                            App.NavigationEnable();
                            this.ProcessEnd(sender, false);
                            return;
                        }
                        locationEnabled = false;
                    }
                    qualityCheckModel = await QualityCheckHelper.BuildDefault(locationEnabled);
                }
                //process
                resModel = await ModuleHelper.IdentityUploadAndVerifyAndSubmit(
                    this._cancelTokenSource.Token,
                    this.WizardBusiness,
                    this._documentBusiness,
                    this.ViewModel.AccessCode,
                    this.ViewModel.PageType,
                    this.CheckNeedSign(),
                    qualityCheckModel,
                    this.ViewModel.ModuleModel
                );
                this._cancelTokenSource = null;
            }
            catch (OperationCanceledException ex)
            {
                LogHelper.LogError(ex);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                this._cancelTokenSource = null;

                await NotifyHelper.TryNotifyError();
            }
            this._cancelTokenSource = null;

            // Only Success counts as a verified identity. Any other code, or no response at
            // all, is treated as a failure.
            if (resModel != null && resModel.ReturnCode == ReturnCodes.Success)
            {
                if (this.CheckIsPhotoId())
                {
                    await this.WizardBusiness.InfoPhotoStatusSave(ViewModel.AccessCode, ViewModel.PageType, PhotoStatus.Confirmed.ToString());
                }

                this.IdentityVerifyAnimationConfirmed();
                // Keeps the confirmed animation on screen for 3000 ms before navigation is turned
                // back on and the wizard moves on.
                await Task.Delay(3000);
                App.NavigationEnable();
                await ModuleHelper.Next(this.WizardBusiness, this.ViewModel.PageType, null, this.CheckDataFilled());

                this.IdentityVerifyAnimationHide();
                this.ProcessEnd(sender);
            }
            else
            {
                // Saving ConfirmFailed makes the next Next press offer a retry instead of
                // advancing straight away.
                if (this.CheckIsPhotoId())
                {
                    await this.WizardBusiness.InfoPhotoStatusSave(ViewModel.AccessCode, ViewModel.PageType, PhotoStatus.ConfirmFailed.ToString());
                }
                // Server messages are shown only when a response arrived; with a null response,
                // any exception other than a cancellation has already raised a generic error
                // above.
                if (resModel != null)
                {
                    await NotifyHelper.TryNotifyError(nameof(AppResource.MessageIdentityPhotoFailed), null, resModel.Messages);
                }

                this.IdentityVerifyAnimationHide();
                this.ProcessEnd(sender);
                App.NavigationEnable();
            }
        }

        /// <summary>
        /// Shows the verifying GIF and translated text in the overlay.
        /// </summary>
        void IdentityVerifyAnimationConfirming()
        {
            this.WebViewIdentityVerify.Source = EncapsulateWebViewSource("identity_verifying.gif");
            this.LabelIdentityVerify.Text = TranslateExtension.Translate(nameof(AppResource.MessageIdentityPhotoConfirming));
            this.ScrollViewIdentityVerify.IsVisible = true;
        }

        /// <summary>
        /// Swaps the overlay to the verified GIF and message, which stays visible during the 3000
        /// ms delay.
        /// </summary>
        void IdentityVerifyAnimationConfirmed()
        {
            this.WebViewIdentityVerify.Source = EncapsulateWebViewSource("identity_verified.gif");
            this.LabelIdentityVerify.Text = TranslateExtension.Translate(nameof(AppResource.MessageIdentityPhotoConfirmed));
            this.ScrollViewIdentityVerify.IsVisible = true;
        }

        void IdentityVerifyAnimationHide()
        {
            this.ScrollViewIdentityVerify.IsVisible = false;
        }

        /// <summary>
        /// Wraps a bare image name in a zero-margin HTML page, and the relative src resolves
        /// against the platform's base URL from the dependency service.
        /// </summary>
        static HtmlWebViewSource EncapsulateWebViewSource(string img)
        {
            return new HtmlWebViewSource
            {
                BaseUrl = DependencyService.Get<IBaseUrl>().Get(),
                Html = string.Format("<html style='margin:0; padding:0;'><body style='margin:0; padding:0;'><img src='{0}' /></body></html>", img)
            };
        }

        /// <summary>
        /// Places module HTML in a table cell of fixed 130px height, centred vertically, with
        /// shared font and spacing styles. The doubled braces are literal CSS braces escaped for
        /// string.Format; the inserted HTML is a format argument, so its own braces need no
        /// escaping.
        /// </summary>
        static HtmlWebViewSource EncapsulateWebViewSourceForHtml(string html)
        {
            html = string.Format(@"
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
        <td valign='middle' style='height: 130px; font-size: 14px; font-family: ""Arial"";'>{0}</td>
    </tr>
</table>
</body>
</html>",
                html);

            return new HtmlWebViewSource
            {

                BaseUrl = DependencyService.Get<IBaseUrl>().Get(),
                Html = html
            };
        }

        /// <summary>
        /// The image height request is zeroed before the base layout so the old request does not
        /// affect how AbsoluteLayoutImage is sized, and the image is then matched to that
        /// container's height.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            this.ImagePhoto.HeightRequest = 0;
            base.OnSizeAllocated(width, height);
            this.ImagePhoto.HeightRequest = this.AbsoluteLayoutImage.Height;
        }

        /// <summary>
        /// Same flow as the take handler but chooses from the gallery, with no front-camera choice;
        /// a picked photo-ID image also needs confirmation.
        /// </summary>
        private async void ButtonPick_OnClicked(object sender, EventArgs e)
        {
            this.ProcessStart(sender);

            //get file name concate
            string fileFullName = this.FileNameConcate();

            if (await PhotoHelper.Pick(fileFullName, this.CheckMax()))
            {
                ModuleHelper.ImproveUploadDocumentReset(ViewModel.PageType);

                await this.WizardBusiness.InfoPhotoSave(this.ViewModel.AccessCode, this.ViewModel.PageType);

                if (this.CheckIsPhotoId())
                {
                    await this.WizardBusiness.InfoPhotoStatusSave(ViewModel.AccessCode, ViewModel.PageType, PhotoStatus.ConfirmNeeded.ToString());
                }

                _mediaFile = fileFullName;
                this.ImagePhoto.Source = null;
                this.ImagePhoto.Source = ImageSource.FromFile(this.WizardBusiness.FilePathGet(_mediaFile));
            }

            this.ViewModel.EnableNext = this.ViewModel.EnableNext || _mediaFile != null;
            this.ViewModel.DataAlreadyFilled = this.ViewModel.DataAlreadyFilled || _mediaFile != null;

            this.ProcessEnd(sender);
        }

        /// <summary>
        /// Page types starting with the selfie prefix, compared case-insensitively, use the front
        /// camera.
        /// </summary>
        bool CheckIsFront() {
            return this.ViewModel.PageType.StartsWithIgnoreCase(ModuleHelper.TypeSelfie);
        }

        bool CheckIsPhotoId()
        {
            return this.ViewModel.PageType.StartsWithIgnoreCase(ModuleHelper.TypePhotoId);
        }

        /// <summary>
        /// Returns len1 when it is positive, otherwise len2; for example, null or 0 with 1920 gives
        /// 1920, and 800 with 1920 gives 800.
        /// </summary>
        int CompareLength(int? len1, int len2)
        {
            if (len1 > 0)
            {
                return (int)len1;
            }
            return len2;
        }

        /// <summary>
        /// A positive module MaxLength wins; otherwise the first matching prefix in the order photo
        /// ID, address proof, selfie picks a PhotoHelper limit, and 1920 is used when none match.
        /// For example, MaxLength null on a selfie page returns MaxSelfie.
        /// </summary>
        int CheckMax()
        {
            var len = this.ViewModel.ModuleModel?.Config?.MaxLength;
            if (len > 0)
            {
                return (int)len;
            }

            var type = this.ViewModel.PageType;
            if (type.StartsWithIgnoreCase(ModuleHelper.TypePhotoId))
            {
                return PhotoHelper.MaxId;
            }
            if (type.StartsWithIgnoreCase(ModuleHelper.TypeAddressProof))
            {
                return PhotoHelper.MaxAddress;
            }
            if (type.StartsWithIgnoreCase(ModuleHelper.TypeSelfie))
            {
                return PhotoHelper.MaxSelfie;
            }
            return 1920;
        }

        /// <summary>
        /// The file name comes from WizardBusiness, keyed by access code and page type.
        /// </summary>
        string FileNameConcate()
        {
            return this.WizardBusiness.FileNameConcate(ViewModel.AccessCode, ViewModel.PageType);
        }

        /// <summary>
        /// Opens the additional-help overlay, which is filled in OnAppearing only when help HTML
        /// exists.
        /// </summary>
        void ButtonHelp_OnClicked(object sender, EventArgs e)
        {
            this.ScrollViewAdditionalHelpHtml.IsVisible = true;
        }

        void ButtonHelpOk_OnClicked(object sender, EventArgs e)
        {
            this.ScrollViewAdditionalHelpHtml.IsVisible = false;
        }

        /// <summary>
        /// Clears the header container before adding a newly built header, so repeated calls don't
        /// stack headers.
        /// </summary>
        public override void AddProgressHeader(IList<int> all, int current)
        {
            this.StackLayoutProgressHeader.Children.Clear();
            this.StackLayoutProgressHeader.Children.Add(Control.MyProgressHeaderWithNavXaml.Build(this, all, current, this.ViewModel.Title));
        }

        /// <summary>
        /// Statuses are saved as strings through ToString and compared case-insensitively, so
        /// renaming a member would change how saved statuses match.
        /// </summary>
        private enum PhotoStatus
        {
            ConfirmNeeded,
            Confirmed,
            ConfirmFailed,
        }
    }
}
