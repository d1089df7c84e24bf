/*
 * Shows the form documents a customer must agree to, one toggle per document, and enables Next
 * only when every toggle is on. Init restores earlier agreement state from the cache, and
 * OnAppearing then builds the toggles from it, so Init has to run first. The same dictionary is
 * handed back through CacheModelBuild, so saved state always matches what is on screen. Tapping a
 * toggle downloads a PDF preview once, keeps it in a temp file for reuse, and CleanUp deletes
 * those files. Next checks location permission, submits the documents with a quality-check model,
 * records the module status and advances the wizard.
 */
using KnowYourCustomer.Businesses;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Views.Control;
using TALNEVEX.Mobile.Core;
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.XamarinForms.Platform;
using Common.XamarinForms.Toolkit;
using KnowYourCustomer.Views.Modal;

namespace KnowYourCustomer.Views.Modular
{
    /// <inheritdoc />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormDocumentPage : FormDocumentPageXaml
    {
        /// <summary>
        /// Resolved once through DependencyService and shared by every page instance.
        /// </summary>
        private static readonly IFileHelper FileHelper = DependencyService.Get<IFileHelper>();
        /// <summary>
        /// Keyed by the sanitized name "{AccessCode}_{identifier}.pdf", with the path of the
        /// written temp file as the value; Preview reuses entries and CleanUp deletes the files.
        /// </summary>
        private readonly IDictionary<string, string> _previewDic = new Dictionary<string, string>();
        private readonly FormDocumentBusiness _formDocumentBusiness = new FormDocumentBusiness();
        /// <summary>
        /// Keyed by document Identifier, so documents with the same identifier share one entry and
        /// one agreement value.
        /// </summary>
        private readonly IDictionary<string, bool> _agreeDic = new Dictionary<string, bool>();
        /// <summary>
        /// Assigned in Init; the ?? fallback there keeps it non-null afterwards, which OnAppearing
        /// relies on.
        /// </summary>
        private IDictionary<string, bool> _cacheModel;

        /// <inheritdoc />
        public FormDocumentPage()
        {
            InitializeComponent();
        }

        /// <inheritdoc />
        public async Task Init()
        {
            var termAndCondition = ViewModel.ModuleModel.Config?.TermAndCondition;
            var nextButtonText = ViewModel.ModuleModel.Config?.NextButtonText;

            if (ViewModel.ModuleModel.HeadTexts != null)
            {
                foreach (var headText in ViewModel.ModuleModel.HeadTexts)
                {
                    StackLayoutHead.Children.Add(new Label { Text = headText });
                }
            }

            if (!string.IsNullOrEmpty(termAndCondition))
            {
                LabelTermAndCondtion.Text = termAndCondition;
            }

            if (!string.IsNullOrEmpty(nextButtonText))
            {
                ButtonNext.Text = nextButtonText;
            }

            // With nothing cached, an empty dictionary makes every toggle start off.
            _cacheModel = await ViewModel.CacheRecover<IDictionary<string, bool>>() ?? new Dictionary<string, bool>();
        }

        /// <inheritdoc />
        public override async Task CleanUp()
        {
            await base.CleanUp();

            // Errors are logged rather than rethrown, so a failed delete never stops the caller;
            // if one delete throws, Clear is skipped and the remaining entries stay.
            try
            {
                foreach (var previewItem in _previewDic)
                {
                    await PhotoHelper.TryDelete(previewItem.Value);
                }
                _previewDic.Clear();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing fires again whenever the page reappears, for example after the PDF
            // preview modal closes, and this guard builds the toggles only once. With no documents
            // the dictionary stays empty, and All on an empty set is true, so Next is enabled.
            if (_agreeDic.Count == 0)
            {

                foreach (var formDocumentItem in ViewModel.ModuleModel.Documents)
                {
                    // A missing key reads as false; with cache {"A": true} and documents A and B,
                    // A starts on, B off, and Next stays disabled.
                    var initValue = _cacheModel.ContainsKey(formDocumentItem.Identifier) && _cacheModel[formDocumentItem.Identifier];
                    _agreeDic[formDocumentItem.Identifier] = initValue;
                    var agreeSwitch = TypeHelper.Create<MyAgreeSwitchXaml>(formDocumentItem.Identifier, formDocumentItem.Name);
                    if (initValue)
                    {
                        agreeSwitch.DoesAgree = true;
                    }
                    // The handlers are attached after the restored value is set, so restoring does
                    // not pass through AgreeSwitch_MyToggled.
                    agreeSwitch.MyToggled += AgreeSwitch_MyToggled;
                    agreeSwitch.MyTapped += AgreeSwitch_MyTapped;
                    StackLayoutFormDocuments.Children.Add(agreeSwitch);
                }

                ViewModel.EnableNext = _agreeDic.All(x => x.Value);
            }
        }

        private void AgreeSwitch_MyToggled(object sender, bool doesAgree)
        {
            var agreeSwitch = (MyAgreeSwitchXaml)sender;
            _agreeDic[agreeSwitch.Identifier] = doesAgree;
            // Recomputed over all documents, so turning any one off disables Next again.
            ViewModel.EnableNext = _agreeDic.All(x => x.Value);

        }

        private async void AgreeSwitch_MyTapped(object sender, EventArgs e)
        {
            var agreeSwitch = (MyAgreeSwitchXaml)sender;
            await Preview(agreeSwitch.Identifier);
        }

        private async Task Preview(string identifier)
        {
            CommonActivityIndicatorShow();

            // For access code "AB12" and identifier "doc1" the key is "AB12_doc1.pdf", with any
            // invalid path characters replaced.
            var fileName = string.Format("{0}_{1}.pdf", ViewModel.AccessCode, identifier).ReplaceInvalidIoCharacters();
            string pdfFilePath;
            //If cache the file is not deleted, don't need the preview again.
            if (_previewDic.ContainsKey(fileName))
            {
                pdfFilePath = _previewDic[fileName];
            }
            else
            {
                //Download again.
                var data = await _formDocumentBusiness.Preview(new FormDocumentPreviewModel
                {
                    AccessCode = ViewModel.AccessCode,
                    Identifier = identifier,
                    CustomerIdentifier = App.MyConfig.CustomerIdentifier,
                    SpecialFields = ViewModel.ModuleModel.SpecialFields,
                    DocumentFieldsDic = ModuleHelper.CurrentModuleSharedInfoModel.DocumentFieldsDic,
                    TemplatesContainerName = ViewModel.ModuleModel.Config?.TemplatesContainerName
                });
                
                // Nothing is stored on failure, so the next tap downloads again.
                if (data == null)
                {
                    await NotifyHelper.TryNotifyError();
                    CommonActivityIndicatorHide();
                    return;
                }

                // The tick prefix makes each download's file name unique on disk, while the
                // dictionary key stays stable for reuse.
                var tempFileName = string.Format("{0}_{1}", DateTime.Now.Ticks, fileName);
                await FileHelper.WriteAsync(ModuleHelper.CurrentAccessCodeAsPath, tempFileName, data);
                pdfFilePath = FileHelper.GetFilePath(ModuleHelper.CurrentAccessCodeAsPath, tempFileName);
                // Recorded so a second tap opens the same file without downloading it again.
                _previewDic[fileName] = pdfFilePath;
            }
            
            CommonActivityIndicatorHide();

            await Navigation.PushModalAsync(new PdfPreviewPage(pdfFilePath));

        }

        private async void ButtonNext_OnClicked(object sender, System.EventArgs e)
        {
            // Paired with ProcessEnd, which every exit path below calls.
            ProcessStart(sender);
            var moduleIdentifier = ViewModel.ModuleModel.ModuleIdentifier;
            // When the module needs no submission, the code skips straight to advancing the
            // wizard.
            if (ModuleHelper.ModuleStatusCheckNeedSubmit(moduleIdentifier))
            {
                ModuleHelper.ModuleStatusSetInProgress(moduleIdentifier);

                var locationEnabled = true;
                var locationResult = await PermissionHelper.CheckLocation();
                // A null result ends quietly, false asks whether to continue without location, and
                // true proceeds with location enabled.
                if (locationResult == null)
                {
                    ProcessEnd(sender);
                    return;
                }

                if (locationResult == false)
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

                // Built after the permission answer because the model depends on whether location
                // may be used.
                var qualityCheckModel = await QualityCheckHelper.BuildDefault(locationEnabled);

                // The submission and cleanup run inside the BackgroundTask scope.
                using (new BackgroundTask())
                {
                    try
                    {
                        // NeedSign defaults to true when the config or its value is absent.
                        var formDocumentSubmitModel = new FormDocumentSubmitModel
                        {
                            AccessCode = ViewModel.AccessCode,
                            QualityCheckModel = qualityCheckModel,
                            Documents = ViewModel.ModuleModel.Documents,
                            NeedSign = ViewModel.ModuleModel.Config?.NeedSign ?? true,
                            CustomerIdentifier = App.MyConfig.CustomerIdentifier,
                            SpecialFields = ViewModel.ModuleModel.SpecialFields,
                            StepId = ModuleHelper.CurrentCaseStepId,
                            DocumentFieldsDic = ModuleHelper.CurrentModuleSharedInfoModel.DocumentFieldsDic,
                            StepName = ViewModel.Title,
                            TemplatesContainerName = ViewModel.ModuleModel.Config?.TemplatesContainerName
                        };

                        var submitResponse = await _formDocumentBusiness.Submit(formDocumentSubmitModel);
                        // The case step id is stored whenever it is positive, even if the return
                        // code then reports failure.
                        if (submitResponse.CaseStepId > 0)
                        {
                            ModuleHelper.SetCurrentCaseStepId(submitResponse.CaseStepId);
                        }

                        if (submitResponse.ReturnCode == ReturnCodes.Success)
                        {
                            ModuleHelper.ModuleStatusSetSuccess(moduleIdentifier);
                        }
                        else
                        {
                            // On failure the page stays open with its toggles and preview files
                            // intact, so the user can retry.
                            ModuleHelper.ModuleStatusSetFail(moduleIdentifier);
                            ProcessEnd(sender);
                            await NotifyHelper.TryNotifyError();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogError(ex);
                        ModuleHelper.ModuleStatusSetFail(moduleIdentifier);
                        ProcessEnd(sender);
                        await NotifyHelper.TryNotifyError();
                        return;
                    }

                    // After a successful submit the preview files are deleted before moving on.
                    await CleanUp();
                }
            }

            // Reached both after a successful submit and when no submit was needed.
            await ModuleHelper.Next(WizardBusiness, moduleIdentifier);

            ProcessEnd(sender);
        }

        /// <inheritdoc />
        public override void AddProgressHeader(IList<int> all, int current)
        {
            // Cleared first so repeated calls replace the header instead of stacking a second one.
            StackLayoutProgressHeader.Children.Clear();
            StackLayoutProgressHeader.Children.Add(MyProgressHeaderWithNavXaml.Build(this, all, current, ViewModel.Title));
        }

        /// <inheritdoc />
        protected override object CacheModelBuild()
        {
            // Returns the live dictionary rather than a copy, so the cache gets the current
            // agreement state.
            return _agreeDic;
        }
    }
}
