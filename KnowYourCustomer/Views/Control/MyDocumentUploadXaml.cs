/*
 * Presents one wizard document-upload step (camera photo, library pick or teleprompter video) as a
 * view bound to a PhotoViewModel and carries it from capture through saving, identity confirmation
 * and submission. Build creates the concrete subclass and awaits Init, which fills the view model,
 * restores the cached media file and status, and applies that status to the visible buttons. The
 * capture handlers set _mediaFile, mark the data filled and call SharedSave, which records photo
 * info and then runs Save. Save builds a quality-check model, may run ProcessConfirm, and starts a
 * document submission whose callbacks feed ProcessUploadStatus and ProcessProgress. CacheSave and
 * CacheRecover keep the media file name and status as JSON per module under the current access
 * code.
 */
using KnowYourCustomer.ViewModels.Wizard;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.XamarinForms.Platform;
using Xamarin.Forms;
using KnowYourCustomer.Businesses;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Models;
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;
using Common.XamarinForms.Toolkit;
using KnowYourCustomer.Views.Modal;
using KnowYourCustomer.Views.Modular;

namespace KnowYourCustomer.Views.Control
{
    /// <summary>
    /// Instances are made only through Build, so _page and ViewModel are set by Init before any
    /// handler or public method runs; every method below dereferences them without a null check.
    /// </summary>
    public abstract class MyDocumentUploadXaml : ContentView
    {
        /// <summary>
        /// Used for fetching teleprompter data and is passed to the packaging and submission
        /// helpers in Save and ProcessConfirm.
        /// </summary>
        private readonly DocumentBusiness _documentBusiness = new DocumentBusiness();

        /// <summary>
        /// Default shape written by CacheSave and read back in Init; a subclass can persist other
        /// data by overriding CacheModelBuild and CacheRecover together.
        /// </summary>
        public class CacheModel
        {
            public string MediaFile { get; set; }
            public CommonStatus Status { get; set; }
        }

        /// <summary>
        /// The names are stored as strings through InfoPhotoStatusSave and compared
        /// case-insensitively with InfoPhotoStatusGet in Save. SharedSave writes ConfirmNeeded on a
        /// first try, and ProcessConfirm writes Confirmed or ConfirmFailed.
        /// </summary>
        private enum PhotoStatus
        {
            ConfirmNeeded,
            Confirmed,
            ConfirmFailed
        }

        /// <summary>
        /// Fallback title (Key) and description (Value) per module identifier, translated once when
        /// the instance is created. Lookup uses the dictionary's default string comparer, which is
        /// case-sensitive, while the selfie check in Init ignores case.
        /// </summary>
        private readonly IDictionary<string, KeyValuePair<string, string>> _titleTextDic =
            new Dictionary<string, KeyValuePair<string, string>>
            {
                {
                    ModuleHelper.TypeSelfie,
                    new KeyValuePair<string, string>("YourFace".Translate(),
                        "DescriptionSelfie".Translate())
                },
                {
                    ModuleHelper.TypePhotoId,
                    new KeyValuePair<string, string>("YourIdentification".Translate(),
                        "DescriptionId".Translate())
                },
                {
                    ModuleHelper.TypePhotoId2,
                    new KeyValuePair<string, string>("YourIdentification2".Translate(),
                        "DescriptionId2".Translate())
                },
                {
                    ModuleHelper.TypeAddressProof,
                    new KeyValuePair<string, string>("YourAddress".Translate(),
                        "DescriptionAddressProof".Translate())
                },
                {
                    ModuleHelper.TypeAddressProof2,
                    new KeyValuePair<string, string>("YourAddress2".Translate(),
                        "DescriptionAddressProof2".Translate())
                }
            };

        /// <summary>
        /// Created fresh for each ProcessConfirm call, passed as the token to
        /// IdentityUploadAndVerifyAndSubmit, and reset to null afterwards.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;

        /// <summary>
        /// Name of the last captured media. For photos it is the FileNameConcate result; for video
        /// it also carries the video extension. It stays null until a capture succeeds or the cache
        /// restores it, and Display_OnTapped and Save both test it.
        /// </summary>
        private string _mediaFile;
        /// <summary>
        /// Set by ProcessConfirm after a skippable confirmation failure. Save reads and resets it,
        /// and SetDataFilled(true) clears it.
        /// </summary>
        private bool _needExtraSave;
        /// <summary>
        /// Fixed in Init; it switches the take-photo button for the record button, turns off the
        /// library button and makes submissions use the video upload path.
        /// </summary>
        private bool _isTelePrompterVideo;

        /// <summary>
        /// Filled from the teleprompter page's FinishEvent arguments and sent as Messages with each
        /// submission.
        /// </summary>
        private IList<DocumentSubmitMessageModel> _messages;
        /// <summary>
        /// Remembers whether the user last chose the library or the camera, so
        /// TakeCameraPhotoOrOpenLibrary can repeat the same source.
        /// </summary>
        private bool _isOpenLibrary;

        protected WizardBusiness WizardBusiness = new WizardBusiness();
        protected IFileHelper FileHelper = DependencyService.Get<IFileHelper>();

        /// <summary>
        /// Last status passed to ProcessUploadStatus; CacheSave persists it.
        /// </summary>
        public CommonStatus Status { get; private set; }

        public static async Task<MyDocumentUploadXaml> Build(FinishDocumentPage page,
            DocumentUploadModuleModel module)
        {
            // TypeHelper.Create picks the concrete subclass; Init must finish before the view is
            // used.
            MyDocumentUploadXaml res = TypeHelper.Create<MyDocumentUploadXaml>();
            await res.Init(page, module);
            return res;
        }

        private FinishDocumentPage _page;
        public PhotoViewModel ViewModel;

        protected MyDocumentUploadXaml()
        {
        }

        /// <summary>
        /// Empty module title or text falls back to _titleTextDic. Only the text is written back to
        /// module.Text; the title fallback lives only in the view model. For example, a selfie
        /// module with an empty Text gets the translated DescriptionSelfie both in
        /// ViewModel.Description and in module.Text.
        /// </summary>
        protected virtual async Task Init(FinishDocumentPage page, DocumentUploadModuleModel module)
        {
            _page = page;
            string title = module.Title;
            string text = module.Text;
            bool isSelfie = module.ModuleIdentifier.EqualsIngoreCase(ModuleHelper.TypeSelfie);
            if (_titleTextDic.ContainsKey(module.ModuleIdentifier))
            {
                KeyValuePair<string, string> pair = _titleTextDic[module.ModuleIdentifier];
                if (string.IsNullOrEmpty(title))
                {
                    title = pair.Key;
                }

                if (string.IsNullOrEmpty(text))
                {
                    text = pair.Value;
                    module.Text = text;
                }
            }

            ViewModel = new PhotoViewModel
            {
                AccessCode = ModuleHelper.CurrentAccessCode,
                Title = title,
                Description = text,
                PageType = module.ModuleIdentifier,
                IsSelfie = isSelfie,
                AllowLibrary = module.Config.AllowLibrary,

                DescriptiveTextHtml = module.DescriptiveTextHtml,
                ExplanationImagePath =
                    ModuleHelper.TryConcateImagePath(ModuleHelper.CurrentAccessCode, module.ExplanationImagePath),
                AdditionalHelpHtml = module.AdditionalHelpHtml,

                HasDescriptiveTextHtml = !string.IsNullOrEmpty(module.DescriptiveTextHtml),

                ModuleModel = module,

                GroupTitle = module.GroupTitle,
                GroupTitleSub = module.GroupTitleSub,
            };
            BindingContext = ViewModel;

            // Only this module model type turns on the video behaviour; TakeVideo's cast relies on
            // it.
            if (module is DocumentUploadTelePrompterVideoModuleModel)
            {
               _isTelePrompterVideo = true;
            }

            CacheModel cache = await CacheRecover<CacheModel>();

            // A cached InProgress status is not restored, so an upload that was interrupted shows
            // as Init again, but its media file is still restored and can be displayed. With no
            // cache the view starts at Init and _mediaFile stays null.
            Status = CommonStatus.Init;
            if (cache != null)
            {
                if (cache.Status != CommonStatus.InProgress)
                {
                    Status = cache.Status;
                }

                _mediaFile = cache.MediaFile;
            }

            // Sets the initial button and status flags to match the restored or initial status.
            ProcessUploadStatus(this.Status);
        }

        private bool CheckAllowLibrary()
        {
            // A missing Config counts as not allowing the library, and video modules never allow
            // it.
            return (ViewModel.ModuleModel.Config?.AllowLibrary ?? false) && !_isTelePrompterVideo;
        }

        /// <summary>
        /// Stores the status and sets the seven view flags. Every branch except InProgress shows
        /// exactly one of take photo or record and sets the library button from CheckAllowLibrary.
        /// InProgress hides all buttons and shows only the uploading status. Any other status value
        /// only updates Status.
        /// </summary>
        public void ProcessUploadStatus(CommonStatus uploadStatus)
        {
            this.Status = uploadStatus;
            if (uploadStatus == CommonStatus.Init)
            {
                ViewModel.ShowButtonTakePhoto = !_isTelePrompterVideo;
                ViewModel.ShowButtonRecord = _isTelePrompterVideo;
                ViewModel.ShowStatusUploading = false;
                ViewModel.ShowStatusSuccess = false;
                ViewModel.ShowStatusError = false;
                ViewModel.ShowButtonLibrary = CheckAllowLibrary();
                ViewModel.ShowStatusWarning = false;
            }
            else if (uploadStatus == CommonStatus.InProgress)
            {
                ViewModel.ShowButtonTakePhoto = false;
                ViewModel.ShowButtonRecord = false;
                ViewModel.ShowStatusUploading = true;
                ViewModel.ShowStatusSuccess = false;
                ViewModel.ShowStatusError = false;
                ViewModel.ShowButtonLibrary = false;
                ViewModel.ShowStatusWarning = false;
            }
            else if (uploadStatus == CommonStatus.Success)


            {
                ViewModel.ShowButtonTakePhoto = !_isTelePrompterVideo;
                ViewModel.ShowButtonRecord = _isTelePrompterVideo;
                ViewModel.ShowStatusUploading = false;
                ViewModel.ShowStatusSuccess = true;
                ViewModel.ShowStatusError = false;
                ViewModel.ShowButtonLibrary = CheckAllowLibrary();
                ViewModel.ShowStatusWarning = false;
            }

            else if (uploadStatus == CommonStatus.Error)
            {
                ViewModel.ShowButtonTakePhoto = !_isTelePrompterVideo;
                ViewModel.ShowButtonRecord = _isTelePrompterVideo;
                ViewModel.ShowStatusUploading = false;
                ViewModel.ShowStatusSuccess = false;
                ViewModel.ShowStatusError = true;
                ViewModel.ShowButtonLibrary = CheckAllowLibrary();
                ViewModel.ShowStatusWarning = false;
                // Error is also logged with the module identifier so failed uploads appear in the
                // logs.
                LogHelper.LogError(new Exception($"{ViewModel.ModuleModel.ModuleIdentifier} upload fails."));
            }
            else if (uploadStatus == CommonStatus.Warning)
            {
                ViewModel.ShowButtonTakePhoto = !_isTelePrompterVideo;
                ViewModel.ShowButtonRecord = _isTelePrompterVideo;
                ViewModel.ShowStatusUploading = false;
                ViewModel.ShowStatusSuccess = false;
                ViewModel.ShowStatusError = false;
                ViewModel.ShowButtonLibrary = CheckAllowLibrary();
                ViewModel.ShowStatusWarning = true;
            }
        }

        /// <summary>
        /// Floors the percentage for display. For example, 42.7 shows "42%", while 0.9 floors to 0,
        /// and so does any value below 1, so ProgressText becomes null.
        /// </summary>
        public void ProcessProgress(double percentage)
        {
            double floor = Math.Floor(percentage);
            ViewModel.ProgressText = floor > 0 ? $"{floor}%" : null;
        }

        protected void Display_OnTapped(object sender, EventArgs e)
        {
            // Does nothing until a media file exists; the page receives the file name and whether
            // it is a video.
            if (!string.IsNullOrEmpty(_mediaFile))
            {
                _page.DocumentDisplay(_mediaFile, _isTelePrompterVideo);
            }
        }

        /// <summary>
        /// Returns false at once when no data is filled. A first try resets the improve-upload
        /// state, records photo info and marks photo-id pages ConfirmNeeded before running Save. An
        /// additional try skips those writes and goes straight to Save. Any exception is logged,
        /// the user is notified and false is returned. The BackgroundTask scope wraps the whole
        /// save.
        /// </summary>
        public async Task<bool> SharedSave(bool addtionalTry = false)
        {
            if (!ViewModel.DataAlreadyFilled)
            {
                return false;
            }

            using (new BackgroundTask())
            {
                try
                {
                    if (!addtionalTry)
                    {
                        ModuleHelper.ImproveUploadDocumentReset(ViewModel.PageType);
                        await WizardBusiness.InfoPhotoSave(ViewModel.AccessCode,
                            ViewModel.PageType);
                        // Writing ConfirmNeeded here is what makes Save run ProcessConfirm when
                        // the module verifies identification immediately.
                        if (CheckIsPhotoId())
                        {
                            await WizardBusiness.InfoPhotoStatusSave(ViewModel.AccessCode,
                                ViewModel.PageType,
                                PhotoStatus.ConfirmNeeded.ToString());
                        }
                    }

                    return await Save(_mediaFile, addtionalTry);
                }
                catch (Exception exception)
                {
                    LogHelper.LogError(exception);
                    await NotifyHelper.TryNotifyError();
                }
            }

            return false;
        }

        /// <summary>
        /// The name depends only on access code and page type, so a retake on the same page reuses
        /// the same name.
        /// </summary>
        private string FileNameConcate()
        {
            return WizardBusiness.FileNameConcate(ViewModel.AccessCode, ViewModel.PageType);
        }

        /// <summary>
        /// ProcessStart and ProcessEnd bracket the capture. When RefreshTip returns false, capture
        /// is skipped but ProcessEnd is still called so the page does not stay busy.
        /// </summary>
        protected async void ButtonCamera_OnTapped(object sender, EventArgs e)
        {
            _isOpenLibrary = false;
            _page.ProcessStart(sender);

            if (!_page.RefreshTip(ViewModel, this))
            {
                _page.ProcessEnd(sender);
                return;
            }

            await TakeCameraPhoto();
            _page.ProcessEnd(sender);
        }

        protected async void ButtonRecord_OnTapped(object sender, EventArgs e)
        {
            await TakeVideo(sender, false);
        }

        /// <summary>
        /// Runs only for teleprompter modules whose record check passes. Consent and text models
        /// are fetched again on each call and copied into the module model before the tip and the
        /// recording page use them. tipProcessed true skips RefreshTip, for a caller that already
        /// showed the tip. Any exception while fetching or opening the page ends the busy state and
        /// shows the no-camera error.
        /// </summary>
        public async Task TakeVideo(object sender, bool tipProcessed)
        {
            bool takePermitted = _isTelePrompterVideo;
            if (takePermitted)
            {
                takePermitted = await PhotoHelper.CheckRecord();
            }

            if (takePermitted)
            {
                try
                {
                    _page.ProcessStart(sender, false);

                    DocumentUploadTelePrompterVideoModuleModel moduleModel =
                        (DocumentUploadTelePrompterVideoModuleModel) ViewModel.ModuleModel;

                    DocumentTelePrompterVideoGetDataResponseModel responseModel =
                        await _documentBusiness.TelePrompterVideoGetData(new TALNEVEX.Mobile.Core.Models.BaseModel
                        {
                            AccessCode = ViewModel.AccessCode,
                            CustomerIdentifier = App.MyConfig.CustomerIdentifier,
                            Language = TranslateExtension.GetTranlationLanguage()
                        });

                    moduleModel.ConsentTextModel = responseModel.ModuleModel.ConsentTextModel;
                    moduleModel.TextModels = responseModel.ModuleModel.TextModels;

                    if (!tipProcessed && !_page.RefreshTip(ViewModel, this))
                    {
                        _page.ProcessEnd(sender, false);
                        return;
                    }

                    ModuleHelper.UpdateStatus(ViewModel.ModuleModel);

                    string file = $"{FileNameConcate()}.{ConstantHelper.VideoExtension}";
                    string filePath = WizardBusiness.FilePathGet(file);

                    TelePrompterVideoPage videoPage =
                        new TelePrompterVideoPage(moduleModel, filePath);
                    // Runs when recording finishes. _mediaFile receives the bare file name, not
                    // filePath, so EnableNext and DataAlreadyFilled become true, and the
                    // recording's messages are kept for the submission before saving.
                    videoPage.FinishEvent += async (o, args) =>
                    {
                        _mediaFile = file;
                        ViewModel.EnableNext = ViewModel.EnableNext || _mediaFile != null;
                        SetDataFilled(ViewModel.DataAlreadyFilled || _mediaFile != null);
                        _messages = args;
                        await SharedSave();
                        _page.UpdateStatus();
                    };

                    // The busy state ends before the modal opens, so the page is not left busy
                    // while the recording page is shown.
                    _page.ProcessEnd(sender, false);
                    await Navigation.PushModalAsync(videoPage);
                }
                catch (Exception exception)
                {
                    LogHelper.LogError(exception);
                    _page.ProcessEnd(sender, false);
                    await NotifyHelper.TryNotifyErrorNoCamera();
                }
            }
        }

        public async Task TakeCameraPhotoOrOpenLibrary()
        {
            // Defaults to the camera because _isOpenLibrary starts false and only
            // ButtonLibrary_OnTapped sets it true.
            if (_isOpenLibrary)
            {
                await OpenLibrary();
            }
            else
            {
                await TakeCameraPhoto();
            }
        }

        protected async void ButtonLibrary_OnTapped(object sender, EventArgs e)
        {
            // Set before the tip so a later TakeCameraPhotoOrOpenLibrary repeats the library pick.
            _isOpenLibrary = true;
            _page.ProcessStart(sender);

            if (!_page.RefreshTip(ViewModel, this))
            {
                _page.ProcessEnd(sender);
                return;
            }

            await OpenLibrary();
            _page.ProcessEnd(sender);
        }

        /// <summary>
        /// There are two capture paths. In the first, Take returns whether a photo was taken and
        /// the page status is refreshed even when it was not. In the second, saving and the status
        /// refresh run only inside the callback passed to Take.
        /// </summary>
        private async Task TakeCameraPhoto()
        {
            ModuleHelper.UpdateStatus(ViewModel.ModuleModel);

            string fileFullName = FileNameConcate();

            if (App.IsLorvara || App.IsZallenor)
            {
                if (await PhotoHelper.Take(fileFullName, CheckIsFront(), CheckMax()))
                {
                    _mediaFile = fileFullName;
                    // _mediaFile was just set, so EnableNext and DataAlreadyFilled both end up
                    // true, and SetDataFilled(true) also clears any pending extra save.
                    ViewModel.EnableNext = ViewModel.EnableNext || _mediaFile != null;
                    SetDataFilled(ViewModel.DataAlreadyFilled || _mediaFile != null);
                    await SharedSave();
                }

                _page.UpdateStatus();
            }
            else
            {
                await PhotoHelper.Take(fileFullName, CheckIsFront(), CheckMax(),
                    ViewModel.ModuleModel,
                    Navigation, async () =>
                    {
                        _mediaFile = fileFullName;
                        ViewModel.EnableNext = ViewModel.EnableNext || _mediaFile != null;
                        SetDataFilled(ViewModel.DataAlreadyFilled || _mediaFile != null);
                        await SharedSave();
                        _page.UpdateStatus();
                    });
            }
        }

        private async Task OpenLibrary()
        {
            ModuleHelper.UpdateStatus(ViewModel.ModuleModel);

            string fileFullName = FileNameConcate();

            // Pick uses the same file name and size limit as the camera path; a cancelled pick
            // only refreshes the page status.
            if (await PhotoHelper.Pick(fileFullName, CheckMax()))
            {
                _mediaFile = fileFullName;
                ViewModel.EnableNext = ViewModel.EnableNext || _mediaFile != null;
                SetDataFilled(ViewModel.DataAlreadyFilled || _mediaFile != null);
                await SharedSave();
            }

            _page.UpdateStatus();
        }

        private bool CheckIsFront()
        {
            // A prefix match that ignores case, so any page type starting with the selfie
            // identifier uses the front camera.
            return ViewModel.PageType.StartsWithIgnoreCase(ModuleHelper.TypeSelfie);
        }

        private bool CheckIsPhotoId()
        {
            // A prefix match that ignores case; it decides the ConfirmNeeded, Confirmed and
            // ConfirmFailed status writes.
            return ViewModel.PageType.StartsWithIgnoreCase(ModuleHelper.TypePhotoId);
        }

        /// <summary>
        /// Returns len1 when it is positive, otherwise len2. A null len1 fails the lifted
        /// comparison, so (null, 800) and (0, 800) both give 800.
        /// </summary>
        private int CompareLength(int? len1, int len2)
        {
            if (len1 > 0)
            {
                return len1.Value;
            }

            return len2;
        }

        /// <summary>
        /// A positive configured MaxLength always wins. Otherwise the first matching type prefix
        /// decides, checked in the order photo id, address proof, selfie, and any other type gets
        /// 1920.
        /// </summary>
        private int CheckMax()
        {
            {
                int? len = ViewModel.ModuleModel?.Config?.MaxLength;
                if (len > 0)
                {
                    return len.Value;
                }
            }


            string type = ViewModel.PageType;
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

        private bool CheckDataFilled()
        {
            return ViewModel.DataAlreadyFilled;
        }

        private void SetDataFilled(bool isFilled)
        {
            // Only true clears a pending extra save; false leaves _needExtraSave as it was.
            ViewModel.DataAlreadyFilled = isFilled;
            if (isFilled)
            {
                _needExtraSave = false;
            }
        }

        private bool CheckNeedSign()
        {
            // Unlike CheckAllowLibrary, this reads Config without a null check, so Config must be
            // set whenever a save or confirmation runs.
            return ViewModel.ModuleModel.Config.NeedSign;
        }

        /// <summary>
        /// Runs in three stages. With filled data and media it packages the data with a
        /// quality-check model. It then decides from the stored photo status whether identity
        /// confirmation runs. Finally it starts a submission unless
        /// ModuleHelper.PhotoGuidCheckExist reports one for the page type. It returns the
        /// confirmation result, or the selfie pre-validation result.
        /// </summary>
        private async Task<bool> Save(string mediaFile, bool addtionalTry)
        {
            // The pending flag counts only on a first try and is reset at once, so a pending extra
            // save is used at most once.
            bool bNeedExtraSave = _needExtraSave && !addtionalTry;
            _needExtraSave = false;
            _mediaFile = mediaFile;

            QualityCheckModel quality = null;
            if (CheckDataFilled() && _mediaFile != null)
            {
                _page.CommonActivityIndicatorShow();

                bool locationEnabled = true;
                bool? permissionLocationEnabled = await PermissionHelper.CheckLocation();
                // A null permission result ends the save without uploading; false lets the user
                // choose to continue without location. Both early returns hide the activity
                // indicator shown by CommonActivityIndicatorShow.
                if (!permissionLocationEnabled.HasValue)
                {
                    _page.ProcessEnd(this, false);
                    return false;
                }

                if (permissionLocationEnabled == false)
                {
                    if (await NotifyHelper.TryNotifyYesOrNo("MessageErrorNoLocation"))
                    {
                        locationEnabled = false;
                    }
                    else
                    {
                        _page.ProcessEnd(this, false);
                        return false;
                    }
                }

                // The quality model records whether location may be used and is reused for the
                // submission model below.
                quality = await QualityCheckHelper.BuildDefault(locationEnabled);

                await ModuleHelper.ProcessPackage(WizardBusiness, _documentBusiness,
                    ViewModel.AccessCode,
                    quality);
                _page.CommonActivityIndicatorHide();
            }

            // Example: on an additional try after a failed confirmation, the status is still
            // ConfirmFailed, so the user is asked to try again. A first try has just written
            // ConfirmNeeded, so confirmation runs directly.
            string photoStatus = await WizardBusiness.InfoPhotoStatusGet(ViewModel.AccessCode,
                ViewModel.PageType);
            bool needCheckIdentificationImmediately =
                ViewModel.ModuleModel.Config.VerifyIdentificationImmediately;
            // The non-short-circuit & evaluates both operands; neither has side effects, so the
            // result equals &&.
            bool bConfirmNeeded =
                PhotoStatus.ConfirmNeeded.ToString()
                    .EqualsIngoreCase(photoStatus)
                & needCheckIdentificationImmediately;
            bool rstConfirmOk = true;
            if (bConfirmNeeded)
            {
                rstConfirmOk = await ProcessConfirm(this);
            }
            else
            {
                if (needCheckIdentificationImmediately && !string.IsNullOrEmpty(photoStatus) &&
                    !PhotoStatus.Confirmed.ToString().EqualsIngoreCase(photoStatus))
                {
                    bool tryAgain =
                        await
                            NotifyHelper.TryNotifyYesOrNo("MessageIdentityPhotoTryAgain");
                    if (tryAgain)
                    {
                        rstConfirmOk = await ProcessConfirm(this);
                        // A retry drops the extra save for this call, since ProcessConfirm decides
                        // the outcome again.
                        bNeedExtraSave = false;
                    }
                    else
                    {
                        // The empty start and end pair resets the page's busy state without
                        // running confirmation.
                        _page.ProcessStart(this);
                        _page.ProcessEnd(this);
                    }
                }
                else
                {
                    _page.ProcessStart(this);
                    _page.ProcessEnd(this);
                }
            }

            // | evaluates both operands, and neither has side effects. Each submission gets a new
            // Guid, and Name falls back to the module title when Name is null.
            if (!ModuleHelper.PhotoGuidCheckExist(ViewModel.PageType) &&
                (CheckDataFilled() | bNeedExtraSave) && _mediaFile != null)
            {
                var model = new DocumentSubmitModel
                {
                    AccessCode = ViewModel.AccessCode,
                    ModuleIdentifier = ViewModel.PageType,
                    Guid = System.Guid.NewGuid().ToString(),
                    PackageId = ModuleHelper.CurrentPackageId,
                    NeedSign = CheckNeedSign(),
                    FileName = _mediaFile,
                    Name = ViewModel.ModuleModel.Name ?? ViewModel.ModuleModel.Title,
                    QualityCheckModel = quality,
                    IsVideo = _isTelePrompterVideo,
                    Messages = _messages,
                    CaseStepId = ViewModel.ModuleModel.CaseStepId,
                    Config = ViewModel.ModuleModel.Config
                };
                // Selfies are submitted and awaited in place with navigation disabled. The
                // returned value is the pre-validation result, not rstConfirmOk, and the
                // asynchronous paths below are skipped.
                if (ViewModel.IsSelfie)
                {
                    App.NavigationDisable();

                    _page.IdentityVerifyAnimationConfirming("MessageDocumentSelfiePreValidationDoing");

                    BaseResponseModel resModel =
                        await ModuleHelper.DocumentSubmit(WizardBusiness, _documentBusiness, model,
                            () =>
                            {
                                ProcessUploadStatus(CommonStatus.Success);
                            },
                            () =>
                            {
                                ProcessUploadStatus(CommonStatus.Error);
                            });
                    bool validateOk = resModel != null && resModel.ReturnCode == TALNEVEX.Mobile.Core.ReturnCodes.Success;

                    if (!validateOk)
                    {
                        await
                            NotifyHelper.TryNotifyError("MessageDocumentSelfiePreValidationFailed");
                    }

                    _page.IdentityVerifyAnimationHide();
                    _page.ProcessEnd(this);
                    App.NavigationEnable();
                    return validateOk;
                }

                // The extra save passes no success callback, so the Warning set by ProcessConfirm
                // stays on screen unless the error callback turns it into Error. The submission is
                // started without being awaited.
                if (bNeedExtraSave)
                {
                    if(model.IsVideo)
                    {
                        ModuleHelper.DocumentSubmitStartForBigFile(WizardBusiness, _documentBusiness, model, null, 
                            () =>
                        {
                            ProcessUploadStatus(CommonStatus.Error);
                        },ProcessProgress);
                    }
                    else
                    {
                        ModuleHelper.DocumentSubmitStart(WizardBusiness, _documentBusiness, model, null, 
                            () =>
                            {
                                ProcessUploadStatus(CommonStatus.Error);
                            });
                    }
                }
                else
                {
                    // An additional try submits nothing here. A first try shows uploading and
                    // starts the submission without awaiting it; video uses the big-file variant,
                    // which also reports progress.
                    if (!addtionalTry)
                    {
                        ProcessUploadStatus(CommonStatus.InProgress);
                        if(model.IsVideo)
                        {
                             ModuleHelper.DocumentSubmitStartForBigFile(WizardBusiness, _documentBusiness,
                                 model,
                                 () => { ProcessUploadStatus(CommonStatus.Success); },
                                 () => { ProcessUploadStatus(CommonStatus.Error); },ProcessProgress);
                        }
                        else
                        {
                            ModuleHelper.DocumentSubmitStart(WizardBusiness, _documentBusiness, model,
                                () => { ProcessUploadStatus(CommonStatus.Success); },
                                () => { ProcessUploadStatus(CommonStatus.Error); });
                        }

                    }
                }
            }

            // True when no confirmation was needed or the user declined the retry.
            return rstConfirmOk;
        }

        /// <summary>
        /// Shows the confirming animation with navigation disabled and returns true only on a -1
        /// return code. On failure, photo-id pages are marked ConfirmFailed, and skippable modules,
        /// or any module when App.IsTalnevex, get Warning and a queued extra save instead of Error.
        /// </summary>
        protected async Task<bool> ProcessConfirm(object sender)
        {
            _page.ProcessStart(sender);
            App.NavigationDisable();

            _page.IdentityVerifyAnimationConfirming("MessageIdentityPhotoConfirming");

            BaseResponseModel resModel = null;
            // A fresh token source for this confirmation; every exit below sets it back to null.
            _cancelTokenSource = new CancellationTokenSource();

            try
            {
                QualityCheckModel quality = null;
                if (CheckDataFilled())
                {
                    bool locationEnabled = true;
                    bool? permissionLocationEnabled = await PermissionHelper.CheckLocation();
                    // These early returns hide the confirming animation and enable navigation
                    // again.
                    if (!permissionLocationEnabled.HasValue)
                    {
                        _page.IdentityVerifyAnimationHide();
                        App.NavigationEnable();
                        _page.ProcessEnd(sender, false);
                        return false;
                    }

                    if (permissionLocationEnabled == false)
                    {
                        if (await NotifyHelper.TryNotifyYesOrNo("MessageErrorNoLocation"))
                        {
                            locationEnabled = false;
                        }
                        else
                        {
                            _page.IdentityVerifyAnimationHide();
                            App.NavigationEnable();
                            _page.ProcessEnd(sender, false);
                            return false;
                        }
                    }

                    quality = await QualityCheckHelper.BuildDefault(locationEnabled);
                }

                // Showing InProgress hides the capture buttons while the upload and verification
                // run.
                ProcessUploadStatus(CommonStatus.InProgress);
                resModel = await ModuleHelper.IdentityUploadAndVerifyAndSubmit(
                    _cancelTokenSource.Token,
                    WizardBusiness, _documentBusiness,
                    ViewModel.AccessCode,
                    ViewModel.PageType,
                    CheckNeedSign(),
                    quality,
                    ViewModel.ModuleModel
                );
                _cancelTokenSource = null;
            }
            catch (OperationCanceledException exception)
            {
                LogHelper.LogError(exception);
            }
            catch (Exception exception)
            {
                LogHelper.LogError(exception);
                _cancelTokenSource = null;
                await NotifyHelper.TryNotifyError();
            }

            _cancelTokenSource = null;

            // Storing Confirmed for photo-id pages makes later saves of this page skip both
            // confirmation and the retry prompt. The three-second delay keeps the confirmed
            // animation visible before it is hidden.
            if (resModel != null && resModel.ReturnCode == TALNEVEX.Mobile.Core.ReturnCodes.Success)
            {
                if (CheckIsPhotoId())
                {
                    await WizardBusiness.InfoPhotoStatusSave(ViewModel.AccessCode,
                        ViewModel.PageType, PhotoStatus.Confirmed.ToString());
                }

                _page.IdentityVerifyAnimationConfirmed();
                await Task.Delay(3000);
                App.NavigationEnable();
                _page.IdentityVerifyAnimationHide();
                _page.ProcessEnd(sender);
                ProcessUploadStatus(CommonStatus.Success);
            }
            else
            {
                if (CheckIsPhotoId())
                {
                    await WizardBusiness.InfoPhotoStatusSave(ViewModel.AccessCode,
                        ViewModel.PageType,
                        PhotoStatus.ConfirmFailed.ToString());
                }

                // A null response (exception or cancellation) shows no failure details here, since
                // the general exception path has already notified the user.
                if (resModel != null)
                {
                    await NotifyHelper.TryNotifyError("MessageIdentityPhotoFailed",
                        details: resModel.Messages);
                }

                _page.IdentityVerifyAnimationHide();
                _page.ProcessEnd(sender);
                App.NavigationEnable();
                bool skip = ViewModel.ModuleModel.IsSkipable || App.IsTalnevex;
                ProcessUploadStatus(skip ? CommonStatus.Warning : CommonStatus.Error);
                if (skip)
                {
                    _needExtraSave = true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// One cache file per module identifier inside the current access code's directory, so
        /// different access codes never share a cache.
        /// </summary>
        private string CacheModelFileName => $"Cache_{ViewModel.ModuleModel.ModuleIdentifier}";

        /// <summary>
        /// Serialises whatever CacheModelBuild returns; an override must stay readable by the
        /// matching CacheRecover.
        /// </summary>
        public async Task CacheSave()
        {
            await FileHelper.WriteTextAsync(ModuleHelper.CurrentAccessCodeAsPath, CacheModelFileName,
                JsonConvert.SerializeObject(CacheModelBuild()));
        }

        protected virtual object CacheModelBuild()
        {
            return new CacheModel
            {
                MediaFile = _mediaFile,
                Status = Status
            };
        }

        /// <summary>
        /// Returns default(T), which is null for CacheModel, when the text is empty or reading or
        /// parsing throws; errors are logged, and Init then starts from Init status.
        /// </summary>
        protected virtual async Task<T> CacheRecover<T>()
        {
            try
            {
                string text = await FileHelper.ReadTextAsync(ModuleHelper.CurrentAccessCodeAsPath, CacheModelFileName);
                if (!string.IsNullOrEmpty(text))
                {
                    return JsonConvert.DeserializeObject<T>(text);
                }
            }
            catch (Exception exception)
            {
                LogHelper.LogError(exception);
            }

            return default(T);
        }

        /// <summary>
        /// Hook for subclasses; the base view has nothing to refresh.
        /// </summary>
        public virtual void RefreshData()
        {
        }

        /// <summary>
        /// Subclasses override this to report their own mandatory check; the base view reports
        /// false.
        /// </summary>
        public virtual bool CheckIsCustomizedMandatory()
        {
            return false;
        }
    }
}
