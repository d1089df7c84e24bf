/*
 * Finishes a document package from the last step of a module flow. Init fills the page with
 * term-and-condition rows and sets the upload button text from the view model's module model. The
 * upload click first rejects the attempt if any module has failed. It then builds a quality-check
 * model once, after asking for location permission. DocumentFinish runs on a background task under
 * a cancellation token that the progress bar's cancel button can trigger: it waits for modules in
 * progress and photo uploads, calls the finish business operation and deletes the wizard info
 * data. On success the click goes to a thank-you page or to the root; otherwise the page stays
 * open for another attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using KnowYourCustomer.Businesses;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Models;
using KnowYourCustomer.Views.Control;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using KnowYourCustomer.Views.Modal;
using TALNEVEX.Mobile.Core.Models;

namespace KnowYourCustomer.Views.Modular
{
    /// <summary>
    /// Closes the generic bound page over the finish view model, giving the partial page a
    /// non-generic base class.
    /// </summary>
    public abstract class FinishPageXaml:ModelBoundContentPage<ViewModels.Module.FinishViewModel>
    {
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FinishPage : FinishPageXaml
    {
        #region private fields

        /// <summary>
        /// One instance per page, used from the background task in DocumentFinish.
        /// </summary>
        private readonly DocumentBusiness _documentBusiness = new DocumentBusiness();

        /// <summary>
        /// Holds the token source of the upload attempt in progress and is cleared after each
        /// attempt. Because the cancel handler uses a null-conditional call, a cancel click while
        /// no attempt runs does nothing.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;

        /// <summary>
        /// Built on the first upload click that gets past the location check and reused by later
        /// clicks, so the location prompt is not shown again once it exists.
        /// </summary>
        private QualityCheckModel _qualityCheckModel;

        #endregion

        public FinishPage()
        {
            InitializeComponent();

            CommonPrepareProgressBar();

            if (ContentViewCommonProgressBar != null)
            {
                // The progress bar's cancel button is wired here once, and it reaches whichever
                // token source the current attempt has set.
                ContentViewCommonProgressBar.CancelClicked += (sender, args) => _cancelTokenSource?.Cancel();
            }
        }

        /// <summary>
        /// Reads ViewModel.ModuleModel, so it needs a bound view model; each call appends rows
        /// without clearing existing ones.
        /// </summary>
        public void Init()
        {
            if (ViewModel.ModuleModel.TermAndCondtionTexts != null)
            {
                Color textColor = (Color) Application.Current.Resources["ColorDark"];
                Color textColorClickable = (Color) Application.Current.Resources["ColorPrimary"];
                
                foreach (var finishSection in ViewModel.ModuleModel.TermAndCondtionTexts)
                {
                    if (finishSection != null)
                    {
                        var stackLayout = new StackLayout
                                          {
                                              Orientation = StackOrientation.Horizontal,
                                              Spacing = 0,
                                              Margin = 0,
                                              Padding = 0
                                          };

                        // A section holding a single entry with blank text becomes an empty row 8
                        // units high instead of a label, giving vertical spacing between sections.
                        if (finishSection.Count == 1 && string.IsNullOrWhiteSpace(finishSection[0].Text))
                        {
                            stackLayout.HeightRequest = 8;
                        }
                        else
                        {
                            foreach (var textModel in finishSection)
                            {
                                var label = new Label {Text = textModel.Text};

                                // Entries without a Uri are plain dark text; entries with one use
                                // the primary colour and open a modal preview of that Uri when
                                // tapped.
                                if (string.IsNullOrEmpty(textModel.Uri))
                                {
                                    label.TextColor = textColor;
                                }
                                else
                                {
                                    label.TextColor = textColorClickable;
                                    label.GestureRecognizers.Add(new TapGestureRecognizer
                                                                 {
                                                                     Command = new Command(async () =>
                                                                                           {
                                                                                               // The lambda captures the textModel of its own loop
                                                                                               // iteration, so each label opens its own Uri.
                                                                                               await
                                                                                                   Navigation
                                                                                                       .PushModalAsync
                                                                                                       (new UriPreviewPage
                                                                                                        (textModel
                                                                                                             .Uri));
                                                                                           })
                                                                 });
                                }

                                stackLayout.Children.Add(label);
                            }
                        }

                        StackLayoutTermAndCondtionTexts.Children.Add(stackLayout);
                    }
                }
            }

            // Falls back to the translated "Upload" text when the module model gives none.
            ButtonUpload.Text = string.IsNullOrEmpty(ViewModel.ModuleModel.UploadText)
                ? TranslateExtension.Translate("Upload")
                : ViewModel.ModuleModel.UploadText;
        }

        #region handlers

        private async void ButtonUpload_OnClicked(object sender, EventArgs e)
        {
            // Stops before any progress UI starts if a module has failed, listing the failed
            // modules' values joined with commas in the error message.
            var moduleStatuses = ModuleHelper.ModuleStatusGetFail();
            if (moduleStatuses.Count > 0)
            {
                await NotifyHelper.TryNotifyErrorFormat("MessageErrorModuleFail", string.Join(", ", moduleStatuses.Values));
                return;
            }

            const int timeLimitationSeconds = ConstantHelper.DefaultTimeoutSeconds;
            var success = false;
            // Every path that returns after this point calls ProcessEnd with the same sender
            // first.
            ProcessStart(sender);

            if (_qualityCheckModel == null)
            {
                var locationEnabled = true;

                //check location

                var permissionGranted = await PermissionHelper.CheckLocation();
                // A null result ends the attempt silently, without building the quality-check
                // model. A false result asks whether to go on without location; answering yes
                // builds the model with location disabled.
                if (permissionGranted == null)
                {
                    ProcessEnd(sender);
                    return;
                }

                if (permissionGranted == false)
                {
                    if (await NotifyHelper.TryNotifyYesOrNo("MessageErrorNoLocation"))
                    {
                        locationEnabled = false;
                    }
                    else
                    {
                        ProcessEnd(sender);
                        return;
                    }
                }

                _qualityCheckModel = await QualityCheckHelper.BuildDefault(locationEnabled);
            }

            // A new token source for each attempt, so cancelling one attempt does not affect the
            // next.
            _cancelTokenSource = new CancellationTokenSource();
            try
            {
                // Lets the user cancel the progress bar, with the default timeout in seconds.
                ContentViewCommonProgressBar?.Cancellable(true, timeLimitationSeconds);
                success = await DocumentFinish(_cancelTokenSource.Token);
                _cancelTokenSource = null;
            }
            catch (OperationCanceledException ex)
            {
                // A cancellation is only logged; success stays false, so the failure branch below
                // ends the attempt.
                LogHelper.LogError(ex);
            }
            catch (Exception ex)
            {
                // Other errors are logged and reported with a generic error message. These include
                // the exception DocumentFinish throws on a non-success return code.
                LogHelper.LogError(ex);
                _cancelTokenSource = null;

                ContentViewCommonProgressBar?.Cancellable(false);
                await NotifyHelper.TryNotifyError();
            }
            // Cleared on every path, so a later cancel click has nothing to cancel until the next
            // attempt.
            _cancelTokenSource = null;

            if (success)
            {
                // Without a thank-you model the user gets a notification and the app returns to
                // its root; otherwise the thank-you page is pushed as a modal.
                if (ViewModel.ModuleModel.ThankYou == null)
                {
                    //go to root
                    await NotifyHelper.TryNotify("ThankYou");
                    ProcessEnd(sender);
                    App.GoToRoot();
                }
                else
                {
                    //go to thank you
                    ProcessEnd(sender);

                    await Navigation.PushModalAsync(ThankYouPageXaml.Build(ViewModel.ModuleModel.ThankYou));
                }

            }
            else
            {
                ProcessEnd(sender);
                // Binds the button's enabled state to DoesAgreeTerms again, so the agreement
                // switch controls whether another attempt can start.
                ButtonUpload.SetBinding(VisualElement.IsEnabledProperty, nameof(ViewModel.DoesAgreeTerms));
            }
        }


        #endregion

        #region private methods

        /// <summary>
        /// Runs on the thread pool. The token is also passed to Task.Run, so a cancel before the
        /// task starts cancels the task itself.
        /// </summary>
        private Task<bool> DocumentFinish(CancellationToken cancelToken)
        {
            return Task.Run(async () =>
                            {
                                // The bar gets a 0.15 share for data and a 0.8 share for photo
                                // uploads. It is then set to 1 only after the finish call
                                // succeeds.
                                var dataPart = 0.15;
                                var photoPart = 0.8;

                                //load data

                                var dic = ModuleHelper.PhotoGuidDic;

                                // The access code is read before the possibly long wait below.
                                var accessCode = ViewModel.AccessCode;

                                CommonProgressBarReport(dataPart);

                                var totalSize = dic.Sum(x => x.Value.TotalSize);


                                // Waits when any module is still in progress or any photo bytes
                                // exist; with nothing in progress and a zero total the wait is
                                // skipped. A zero total after the wait counts as all uploaded.
                                if (ModuleHelper.ModuleStatusGetInProgress().Count > 0 || totalSize > 0)
                                {
                                    while (true)
                                    {
                                        // Both this check and the token-aware delay raise
                                        // OperationCanceledException, which the click handler
                                        // catches.
                                        cancelToken.ThrowIfCancellationRequested();

                                        await Task.Delay(1000, cancelToken);

                                        // Upload progress is read only once no module is in
                                        // progress; until then the bar stays at the data share.
                                        // The total is taken again then, as a module in progress
                                        // may have added photos since the wait began.
                                        if (ModuleHelper.ModuleStatusGetInProgress().Count <= 0)
                                        {
                                            totalSize = dic.Sum(x => x.Value.TotalSize);
                                            var uploadedSize = dic.Sum(x => x.Value.UploadedSize);

                                            // The bar runs from 0.15 up to 0.95 as photos upload,
                                            // the 0.8 photo share scaled by the uploaded fraction.
                                            // With 3 of 6 MB sent it shows 0.15 + 0.8 × 0.5 =
                                            // 0.55.
                                            CommonProgressBarReport(totalSize > 0 ? dataPart + photoPart * uploadedSize / totalSize : dataPart + photoPart);

                                            // The loop exits once the uploaded bytes reach the
                                            // total. With a total of zero, it exits at the first
                                            // check after no module is in progress.
                                            if (uploadedSize >= totalSize)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }

                                
                                // MinimumDocumentCount is the number of entries in the photo
                                // dictionary. Reading Result blocks this background thread until
                                // the finish call completes.
                                var finishResult = _documentBusiness.Finish(new DocumentFinishModel
                                                                            {
                                                                                AccessCode = accessCode,
                                                                                PackageId = ModuleHelper.CurrentPackageId,
                                                                                MinimumDocumentCount = dic.Count,
                                                                                QualityCheckModel = _qualityCheckModel,
                                                                                IgnoreTermAndCondtion =
                                                                                    ViewModel.IgnoreTermAndCondtion
                                                                            });

                                // Any non-success return code becomes a plain exception, which
                                // reaches the click handler's general catch.
                                if (finishResult.Result.ReturnCode != TALNEVEX.Mobile.Core.ReturnCodes.Success)
                                {
                                    throw new Exception();
                                }

                                // Wizard info data is deleted only after the finish call has
                                // succeeded.
                                WizardBusiness.InfoDataDelete();

                                // Fills the bar before reporting success.
                                CommonProgressBarReport(1);

                                return true;
                            },
                            cancelToken);
        }


        #endregion

        private void SwitchDoesAgreeTerms_OnToggled(object sender, ToggledEventArgs e)
        {
            // Stores the switch value in the view model; the upload button's enabled state can be
            // bound to this property.
            ViewModel.DoesAgreeTerms = e.Value;
        }

        /// <summary>
        /// Replaces the header contents with one new header built from the step list, the current
        /// step and the view model's title.
        /// </summary>
        public override void AddProgressHeader(IList<int> all, int current)
        {
            StackLayoutProgressHeader.Children.Clear();
            StackLayoutProgressHeader.Children.Add(MyProgressHeaderWithNavXaml.Build(this, all, current, ViewModel.Title));
        }
    }
}
