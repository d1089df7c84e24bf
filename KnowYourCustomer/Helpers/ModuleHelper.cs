/*
 * Drives a wizard of configurable modules for one session. SetCurrent stores the login response,
 * access code and birth date and clears every per-session dictionary. Next and Previous then walk
 * the module list from the mobile config, skipping error modules and modules hidden by
 * case-property rules. When the finish module carries a document config, they also skip the
 * document modules, which the finish page shows instead. Pages are built per module type, cached
 * by module identifier and pushed or popped on the main navigation stack, and the last visited
 * identifier is written to a file so a later login can resume there. Server requests that must
 * stay in order wait for every queued request and the current file task, while background document
 * submits are chained one after another on a single file task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.XamarinForms.Platform;
using Common.XamarinForms.Toolkit;
using KnowYourCustomer.Businesses;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Models;
using KnowYourCustomer.ViewModels;
using KnowYourCustomer.Views;
using KnowYourCustomer.Views.Modular;
using KnowYourCustomer.ViewModels.Module;
using KnowYourCustomer.ViewModels.Wizard;
using TALNEVEX.Mobile.Core;
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace KnowYourCustomer.Helpers
{
    /// <summary>
    /// All state is static, so one wizard session exists per process. SetCurrent must run before
    /// any member that reads _current, since most of them dereference it without a null check.
    /// </summary>
    public static class ModuleHelper
    {
        /// <summary>
        /// Maps a group key, which is the group's module identifiers joined with ";", to the
        /// identifiers in that group that were completed with data. Filled by ProcessGroup and
        /// cleared by SetCurrent.
        /// </summary>
        private static readonly IDictionary<string, IList<string>> GroupStatuses = new Dictionary<string, IList<string>>();
        /// <summary>
        /// Last status per module identifier. A later call for the same identifier overwrites the
        /// earlier entry, and an identifier with no entry counts as never started.
        /// </summary>
        private static readonly IDictionary<string, ModuleStatusModel> ModuleStatusDic = new Dictionary<string, ModuleStatusModel>();
        /// <summary>
        /// Shared info for the session. SetCurrent recreates it empty, and ModuleNext replaces it
        /// from the cache when resuming at a stored module. Its CasePropertiesDic drives module
        /// filtering in navigation and in the progress header.
        /// </summary>
        public static ModuleSharedInfoModel CurrentModuleSharedInfoModel { get; private set; }
        public static LoginModuleModel InitLoginModuleModel { get; private set; }

        /// <summary>
        /// Module identifiers with built-in meaning. ProcessDocumentUploadModule compares them
        /// case-insensitively to pick default titles and texts, and AutoCropingGet uses the selfie
        /// one as a prefix.
        /// </summary>
        public const string TypeLogin = "login";
        public const string TypeSelfie = "selfie";
        public const string TypePhotoId = "photoid";
        public const string TypePhotoId2 = "photoid_additional";
        public const string TypeAddressProof = "poa";
        public const string TypeAddressProof2 = "poa_additional";
        public const string TypeManual = "manual";

        /// <summary>
        /// Finish page built once per session when documents are shown on the finish page. It is
        /// reused on later visits and reset to null by SetCurrent.
        /// </summary>
        private static FinishDocumentPage _finishDocumentPage;
        private static string _currentAccessCode;
        private static string _signUpPrefix;
        private const string BokerPrefix = "BR";
        /// <summary>
        /// For a sign-up journey, meaning the finish module has sign-up config, the code is
        /// generated from the stored prefix and the customer identifier on each read instead of
        /// being taken from _currentAccessCode.
        /// </summary>
        public static string CurrentAccessCode
        {
            get
            {
                if (_current?.MobileConfigDto?.SignUpFinishModule != null)
                {
                    return SignUpHelper.GenerateAccessCode(_signUpPrefix, App.MyConfig.CustomerIdentifier);
                }

                return _currentAccessCode;
            }
        }

        /// <summary>
        /// Access code made usable as a file path. It is the folder key for the cached start module
        /// identifier. It is based on _currentAccessCode, not on CurrentAccessCode, so in a sign-up
        /// journey it differs from the generated code.
        /// </summary>
        public static string CurrentAccessCodeAsPath => _currentAccessCode?.ReplaceInvalidIoCharacters();

        public static string CurrentBirthDate { get; private set; }

        /// <summary>
        /// These accessors read _current directly and throw if SetCurrent has not run yet.
        /// </summary>
        public static int CurrentPackageId => _current.PackageId;
        public static int CurrentCustomerId => _current.CustomerId;
        public static string CurrentAccountId => _current.AccountId;
        public static long CurrentCaseStepId => _current.CaseStepId;
        public static long CurrentMinSpaceInMbForPhoto => _current.MinSpaceInMbForPhoto;

        /// <summary>
        /// Unlike the accessors above, this one returns null when no session or no config is set.
        /// </summary>
        public static IList<ModuleModel> CurrentModules => _current?.MobileConfigDto?.Modules;

        public static MobileConfigDto CurrentMobileConfigDto => _current.MobileConfigDto;

        public static IdentityLoginResponseModel Current => _current;
        public static bool CurrentIsSignUpJourney => _current?.MobileConfigDto?.SignUpFinishModule != null;
        public static HelpConfigModel CurrentHelpConfigModel => _current.MobileConfigDto?.HelpConfig;

        private static IdentityLoginResponseModel _current;

        /// <summary>
        /// True when the finish module has a document config. DocumentUpload and FormDocument
        /// modules are then left out of navigation and the progress header, and the finish page
        /// shows them instead.
        /// </summary>
        private static bool _processDocumentsInFinish;
        /// <summary>
        /// File name, under the access code folder, that holds the identifier of the last page
        /// pushed or popped to.
        /// </summary>
        private const string CacheStartModuleIdentifier = "Cache_StartModuleIdentifier";

        /// <summary>
        /// Resolved once, when the class is first used, from the global dependency service
        /// instance.
        /// </summary>
        private static readonly IFileHelper FileHelper = DependencyService.Get<IFileHelper>(DependencyFetchTarget.GlobalInstance);

        // For go to previous page
        public static IDictionary<string, ModelBoundContentPage> CurrentPages = new Dictionary<string, ModelBoundContentPage>();
        /// <summary>
        /// Starts a new session and drops every cached page, status, group count, upload record and
        /// queued request reference from an earlier session. The document-in-finish flag is
        /// computed last from the new config. For example, a finish module with a non-null
        /// DocumentConfig sets it to true, while a finish module without one, or no finish module
        /// at all, leaves it false.
        /// </summary>
        public static void SetCurrent(IdentityLoginResponseModel current, string accessCode, string birthDate, string signUpPrefix = null)
        {
            _finishDocumentPage = null;

            _current = current;
            _currentAccessCode = accessCode;
            _signUpPrefix = signUpPrefix;
            CurrentBirthDate = birthDate;

            PhotoGuidDic.Clear();
            ModuleStatusDic.Clear();
            GroupStatuses.Clear();
            CurrentModuleSharedInfoModel = new ModuleSharedInfoModel();

            CurrentPages.Clear();

            // Taken under the same lock that every other access to this list uses.
            lock (PreviousTasks) PreviousTasks.Clear();

            _processDocumentsInFinish = current.MobileConfigDto?.Modules?.FirstOrDefault(x => x.ModuleType == ModuleType.Finish) is FinishModuleModel finishModuleModel && finishModuleModel.DocumentConfig != null;
        }

        /// <summary>
        /// Changes the birth date without resetting any other session state.
        /// </summary>
        public static void SetCurrentBirthDate(string birthDate)
        {
            CurrentBirthDate = birthDate;
        }

        /// <summary>
        /// Each status setter replaces the whole entry for the identifier, so only the latest
        /// status is kept.
        /// </summary>
        public static void ModuleStatusSetSuccess(string identifier)
        {
            ModuleStatusDic[identifier] = new ModuleStatusModel { StatusType = ModuleStatusType.Success };
        }

        public static void ModuleStatusSetInProgress(string identifier)
        {
            ModuleStatusDic[identifier] = new ModuleStatusModel { StatusType = ModuleStatusType.InProgress };
        }

        /// <summary>
        /// Also logs an error that names the failed identifier.
        /// </summary>
        public static void ModuleStatusSetFail(string identifier)
        {
            ModuleStatusDic[identifier] = new ModuleStatusModel { StatusType = ModuleStatusType.Fail };

            LogHelper.LogError(new Exception($"{identifier} failed."));
        }

        public static void ModuleStatusSetStart(string identifier)
        {
            ModuleStatusDic[identifier] = new ModuleStatusModel { StatusType = ModuleStatusType.Start };
        }

        /// <summary>
        /// A module needs submitting when it has no status, failed, or was only started, while
        /// InProgress and Success count as pending or done. Example: after
        /// ModuleStatusSetStart("selfie") this returns true, and after
        /// ModuleStatusSetSuccess("selfie") it returns false.
        /// </summary>
        public static bool ModuleStatusCheckNeedSubmit(string identifier)
        {
            return !ModuleStatusDic.ContainsKey(identifier) || ModuleStatusDic[identifier].StatusType == ModuleStatusType.Fail ||
                   ModuleStatusDic[identifier].StatusType == ModuleStatusType.Start;
        }

        public static bool ModuleStatusExist(string identifier)
        {
            return ModuleStatusDic.ContainsKey(identifier);
        }

        /// <summary>
        /// Maps each identifier with an InProgress status to its module title. A status for an
        /// identifier that is not in the config still appears, with a null title.
        /// </summary>
        public static IDictionary<string, string> ModuleStatusGetInProgress()
        {
            Dictionary<string, string> res = new Dictionary<string, string>();

            foreach (var item in ModuleStatusDic)
            {
                if (item.Value.StatusType == ModuleStatusType.InProgress)
                {
                    res[item.Key] = _current.MobileConfigDto.Modules.FirstOrDefault(y => y.ModuleIdentifier == item.Key)?.Title;
                }
            }

            return res;
        }

        /// <summary>
        /// Works like ModuleStatusGetInProgress for failed modules, but identifiers missing from
        /// the config are skipped, and the module name is preferred over the title.
        /// </summary>
        public static IDictionary<string, string> ModuleStatusGetFail()
        {
            Dictionary<string, string> res = new Dictionary<string, string>();

            foreach (var item in ModuleStatusDic)
            {
                if (item.Value.StatusType == ModuleStatusType.Fail)
                {
                    var module = _current.MobileConfigDto.Modules.FirstOrDefault(y => y.ModuleIdentifier == item.Key);
                    if (module != null)
                    {
                        res[item.Key] = module.Name ?? module.Title;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Scans every stored status for any InProgress entry.
        /// </summary>
        public static bool ModuleStatusHasInProgress(string identifier)
        {
            return ModuleStatusDic.Values.Any(x => x.StatusType == ModuleStatusType.InProgress);
        }

        /// <summary>
        /// Writes into the shared login response, so every later reader of CurrentPackageId sees
        /// the new value.
        /// </summary>
        public static void SetCurrentPackageId(int id)
        {
            _current.PackageId = id;
        }
        public static void SetCurrentCaseStepId(long id)
        {
            _current.CaseStepId = id;
        }

        /// <summary>
        /// Kept for the session; ProcessStatusModule reads its description.
        /// </summary>
        public static void SetInitLoginModuleModel(LoginModuleModel model)
        {
            InitLoginModuleModel = model;
        }

        /// <summary>
        /// Finds the module to show after the one named by type. With no type or the login type, it
        /// resumes at the identifier cached on file, then at the server's start module. If that
        /// module is a document module shown on the finish page, the finish module is returned
        /// instead; otherwise cached shared info is restored. Failing both, it returns the first
        /// navigable non-error module. For any other type, it returns the module after it in the
        /// filtered list, or null when that module is last or not found.
        /// </summary>
        public static async Task<ModuleModel> ModuleNext(this IdentityLoginResponseModel model, string type)
        {
            if (string.IsNullOrEmpty(type) || type.EqualsIngoreCase(TypeLogin))
            {
                // get last stay page
                string startModuleIdentifier = await FileHelper.ReadTextAsync(CurrentAccessCodeAsPath, CacheStartModuleIdentifier);
                if (string.IsNullOrEmpty(startModuleIdentifier))
                {
                    startModuleIdentifier = model.StartModuleIdentifier;
                }

                if (!string.IsNullOrEmpty(startModuleIdentifier))
                {
                    var startModule = model.MobileConfigDto.Modules.FirstOrDefault(x => x.ModuleIdentifier == startModuleIdentifier);
                    if (startModule != null)
                    {
                        // In this mode document modules are not pages of their own, so resuming at
                        // one lands on the finish page, and shared info is not restored on that
                        // path.
                        if (FinishPageIncludeModules.Contains(startModule.ModuleType) && _processDocumentsInFinish)
                        {
                            var finish = model.MobileConfigDto.Modules.FirstOrDefault(x => x.ModuleType == ModuleType.Finish);
                            if (finish != null)
                            {
                                return finish;
                            }
                        }

                        CurrentModuleSharedInfoModel = await App.RestoreCacheModuleSharedInfoModel();
                        return startModule;
                    }
                }

                // just go to first
                return model.MobileConfigDto.Modules.FirstOrDefault(x => x.ModuleType != ModuleType.Error && !(_processDocumentsInFinish && FinishPageIncludeModules.Contains(x.ModuleType)));
            }

            // Uses the same filtering as ModulePrevious and InitProgressHeader, so next, previous
            // and the progress header agree on the order. Example: modules A, B (DocumentUpload)
            // and C with documents on the finish page give [A, C], so the module after A is C.
            var navigableModules = model.MobileConfigDto.Modules.Where(x => !_processDocumentsInFinish || !FinishPageIncludeModules.Contains(x.ModuleType)).Where(x => x.ModuleType != ModuleType.Error).ToList();
            var modules = FilterModulesWithCaseProperties(navigableModules, CurrentModuleSharedInfoModel.CasePropertiesDic, _current.MobileConfigDto.CasePropertyRules).ToList();
            // The identifier match is case-insensitive. If the type is last or not found, the loop
            // ends and null is returned, which Next treats as the end of the wizard.
            for (int i = 0; i < modules.Count; i++)
            {
                if (modules[i].ModuleIdentifier.EqualsIngoreCase(type))
                {
                    var next = i + 1;
                    if (next < modules.Count)
                    {
                        return modules[next];
                    }

                    break;
                }
            }

            return null;
        }

        /// <summary>
        /// Mirror of ModuleNext for the non-login case. Returns the module before the one named by
        /// type in the filtered list, or null for the first module or an unknown identifier.
        /// </summary>
        private static ModuleModel ModulePrevious(this IdentityLoginResponseModel model, string type)
        {
            var navigableModules = model.MobileConfigDto.Modules.Where(x => !_processDocumentsInFinish || !FinishPageIncludeModules.Contains(x.ModuleType)).Where(x => x.ModuleType != ModuleType.Error).ToList();
            var modules = FilterModulesWithCaseProperties(navigableModules, CurrentModuleSharedInfoModel.CasePropertiesDic, _current.MobileConfigDto.CasePropertyRules).ToList();
            for (int i = 0; i < modules.Count; i++)
            {
                if (modules[i].ModuleIdentifier.EqualsIngoreCase(type))
                {
                    var previous = i - 1;
                    if (previous >= 0)
                    {
                        return modules[previous];
                    }

                    break;
                }
            }

            return null;
        }
        /// <summary>
        /// Searches the full, unfiltered module list, so hidden and error modules can be found too.
        /// </summary>
        private static ModuleModel ModuleFind(this IdentityLoginResponseModel model, string type)
        {
            return model.MobileConfigDto.Modules.FirstOrDefault(x => x.ModuleIdentifier.EqualsIngoreCase(type));
        }

        /// <summary>
        /// Moves forward from the module named by previous. Group rules run first and can stop
        /// navigation, and after login the basic identity data is saved locally. When no module
        /// follows, Finish runs and nothing is pushed. Otherwise the next module gets a Start
        /// status and is reported once, its page is reused or built and cached, its identifier is
        /// saved for resuming, and the page is pushed. Build and navigation errors are logged, not
        /// thrown. The return value is null on every path.
        /// </summary>
        public static async Task<object> Next(WizardBusiness business, string previous, object currentViewModel = null, bool dataFilled = true)
        {
            if (!await ProcessGroup(previous, dataFilled))
            {
                return null;
            }

            if (TypeLogin.EqualsIngoreCase(previous))
            {
                var dataModel = new DataViewModel
                {
                    AccessCode = CurrentAccessCode,
                    AccountId = _current.AccountId,
                    CustomerId = _current.CustomerId,
                    TransactionId = _current.TransactionId,
                };
                // Saved under CurrentAccessCode, which in a sign-up journey is the generated code.
                await business.InfoDataSave(dataModel.To(), CurrentAccessCode);
            }

            var nextModule = await ModuleNext(_current, previous);

            // no more page
            if (nextModule == null)
            {
                await Finish();
                return null;
            }

            // Status modules are never tracked. A module that already has a status keeps it, so
            // moving back and forth does not reset a Success.
            if (!(nextModule is StatusModuleModel) && !ModuleStatusExist(nextModule.ModuleIdentifier))
            {
                ModuleStatusSetStart(nextModule.ModuleIdentifier);

                UpdateStatus(nextModule);
            }

            try
            {
                ModelBoundContentPage page;
                if (CurrentPages.ContainsKey(nextModule.ModuleIdentifier))
                {
                    page = CurrentPages[nextModule.ModuleIdentifier];

                    // A cached page is cleaned and refreshed before reuse. Its progress header is
                    // rebuilt because changed case properties can hide or show modules and shift
                    // the numbers.
                    await page.CleanUp();

                    await page.RefreshData();

                    var current = InitProgressHeader(nextModule.ModuleIdentifier, out var all);
                    page.AddProgressHeader(all, current);
                }
                else
                {
                    // A module type with no builder yields null, and then the page is neither
                    // cached nor pushed.
                    page = await BuildModelBoundContentPage(business, nextModule);
                    if (page != null)
                    {
                        CurrentPages.Add(nextModule.ModuleIdentifier, page);
                    }
                }

                if (page != null)
                {
                    // Written before the push so that the next login resumes at this module.
                    await FileHelper.WriteTextAsync(CurrentAccessCodeAsPath, CacheStartModuleIdentifier, nextModule.ModuleIdentifier);

                    await NavigationPushAsync(page);
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError(e);
            }

            return null;
        }

        /// <summary>
        /// Goes back one module from the page's own module. A cached previous page is reused;
        /// otherwise it is built while the current page shows its busy state. A page not already on
        /// the navigation stack is inserted just below the current page before the current page is
        /// popped. The result looks like a back move even when the earlier page was never pushed,
        /// for example after resuming at a later module.
        /// </summary>
        public static async Task Previous(WizardBusiness business, ModelBoundContentPage currentPage)
        {
            var previousModule = ModulePrevious(_current, currentPage.GetViewModel().GetModuleModel().ModuleIdentifier);

            // no more page
            if (previousModule == null)
            {
                return;
            }

            if (!(previousModule is StatusModuleModel) && !ModuleStatusExist(previousModule.ModuleIdentifier))
            {
                ModuleStatusSetStart(previousModule.ModuleIdentifier);

                UpdateStatus(previousModule);
            }

            try
            {
                ModelBoundContentPage page;
                if (CurrentPages.ContainsKey(previousModule.ModuleIdentifier))
                {
                    page = CurrentPages[previousModule.ModuleIdentifier];

                    // A reused page is not cleaned or refreshed here; only its progress header is
                    // rebuilt.
                    var current = InitProgressHeader(previousModule.ModuleIdentifier, out var all);
                    page.AddProgressHeader(all, current);
                }
                else
                {
                    currentPage.ProcessStart(null, false);

                    page = await BuildModelBoundContentPage(business, previousModule);
                    if (page != null)
                    {
                        CurrentPages.Add(previousModule.ModuleIdentifier, page);
                    }

                    currentPage.ProcessEnd(null, false);
                }

                if (page != null)
                {
                    await FileHelper.WriteTextAsync(CurrentAccessCodeAsPath, CacheStartModuleIdentifier, previousModule.ModuleIdentifier);

                    var navigation = Application.Current.MainPage.Navigation;
                    // Inserting only when the page is absent keeps the same page from appearing
                    // twice on the stack.
                    if (navigation.NavigationStack.All(x => x != page))
                    {
                        NavigationPage.SetHasNavigationBar(page, false);
                        navigation.InsertPageBefore(page, currentPage);
                    }

                    await navigation.PopAsync();
                }
            }
            catch (Exception e)
            {
                // A failed build of the previous page still hides the busy indicator.
                currentPage.ProcessEnd(null, false);
                LogHelper.LogError(e);
            }
        }

        /// <summary>
        /// Picks the page builder by the runtime type of the module. The checks are separate ifs,
        /// so for a module matching more than one type the last matching check decides the page.
        /// </summary>
        private static async Task<ModelBoundContentPage> BuildModelBoundContentPage(WizardBusiness business, ModuleModel nextModule)
        {
            ModelBoundContentPage page = null;
            if (nextModule is FormDataModuleModel formDataModuleModel)
            {
                page = await ProcessFormDataModule(formDataModuleModel);
            }

            if (nextModule is FormDataDocumentModuleModel formDataDocumentModuleModel)
            {
                page = await ProcessFormDataDocumentModule(formDataDocumentModuleModel);
            }

            if (nextModule is FormDocumentModuleModel formDocumentModuleModel)
            {
                page = await ProcessFormDocumentModule(formDocumentModuleModel);
            }

            if (nextModule is DocumentUploadModuleModel documentUploadModuleModel)
            {
                page = await ProcessDocumentUploadModule(business, documentUploadModuleModel);
            }

            if (nextModule is FinishModuleModel finishModuleModel)
            {
                page = await ProcessFinishModule(finishModuleModel);
            }

            if (nextModule is InformationModuleModel informationModuleModel)
            {
                page = await ProcessInformationModule(informationModuleModel);
            }

            if (nextModule is GeolocationTaggingModuleModel geolocationModuleModel)
            {
                page = await ProcessGeolocationTaggingModule(geolocationModuleModel);
            }

            if (nextModule is StatusModuleModel statusModel)
            {
                page = await ProcessStatusModule(statusModel);
            }

            return page;
        }

        /// <summary>
        /// Module types that the finish page shows when the finish module has a document config.
        /// </summary>
        private static readonly IList<ModuleType> FinishPageIncludeModules = new List<ModuleType> { ModuleType.DocumentUpload, ModuleType.FormDocument };

        /// <summary>
        /// Reports the module to the server without blocking the caller. Each report is chained
        /// after the previous one through ContinueWith and Unwrap, so reports run in call order. A
        /// failed report is only logged and does not stop later ones. The model is built at call
        /// time, so it carries the access code current at that moment.
        /// </summary>
        public static void UpdateStatus(ModuleModel module)
        {
            var statusModel = new IdentityUpdateStatusModel
            {
                AccessCode = CurrentAccessCode,
                CustomerIdentifier = App.MyConfig.CustomerIdentifier,
                ModuleType = module.ModuleType,
                ModuleIdentifier = module.ModuleIdentifier,
                Title = module.Title,
                TitleKey = module.TitleKey
            };

            _previousTask = _previousTask.ContinueWith((task1) =>
            {
                return Task.Run(
                    async () =>
                    {
                        try
                        {
                            await new IdentityBusiness().UpdateStatus(statusModel);
                        }
                        catch (Exception e)
                        {
                            LogHelper.LogError(e);
                        }
                    });
            }).Unwrap();
        }

        /// <summary>
        /// Enforces minimum counts for groups of modules. For each group containing identifier, the
        /// identifier is counted when dataFilled is true. When it is the last module of the group
        /// and fewer than MandatoryCount were filled, an error lists all group titles and false
        /// stops Next. Example: group [poa, poa_additional] with MandatoryCount 1 and both skipped
        /// gives a count of 0 at poa_additional, so navigation stops. No groups means true.
        /// </summary>
        public static async Task<bool> ProcessGroup(string identifier, bool dataFilled)
        {
            if (_current.MobileConfigDto?.GroupConfig?.Count > 0)
            {
                foreach (var config in _current.MobileConfigDto.GroupConfig.ToList())
                {
                    if (!config.GroupModuleIdentifiers.Contains(identifier))
                    {
                        continue;
                    }

                    // The joined identifiers give the group the same key on every call.
                    var key = string.Join(";", config.GroupModuleIdentifiers);

                    if (!GroupStatuses.ContainsKey(key))
                    {
                        GroupStatuses.Add(key, new List<string>());
                    }

                    // Each identifier is counted once, and skipping a module later does not remove
                    // an earlier fill.
                    if (dataFilled && !GroupStatuses[key].Contains(identifier))
                    {
                        GroupStatuses[key].Add(identifier);
                    }

                    if (config.GroupModuleIdentifiers.IndexOf(identifier) == config.GroupModuleIdentifiers.Count - 1 && GroupStatuses[key].Count < config.MandatoryCount)
                    {
                        var items = config.GroupModuleIdentifiers.Select(x => _current.MobileConfigDto.Modules.FirstOrDefault(y => y.ModuleIdentifier == x)?.Title ?? x);
                        await NotifyHelper.TryNotifyErrorMessage($"You need to upload {config.MandatoryCount} of this documents: {string.Join(", ", items)}.");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the photo page for a document upload module. The stored photo for the module, if
        /// any, is loaded first. When present, the page starts with it shown, Next enabled and the
        /// data marked as filled. For the built-in identifiers, a missing title and text fall back
        /// to translated defaults, and the selfie identifier also sets IsSelfie. Other identifiers
        /// keep their configured values as they are.
        /// </summary>
        private static async Task<ModelBoundContentPage> ProcessDocumentUploadModule(WizardBusiness business, DocumentUploadModuleModel nextModule)
        {
            var title = nextModule.Title;
            var text = nextModule.Text;

            var type = nextModule.ModuleIdentifier;
            var stream = await business.InfoPhotoGet(CurrentAccessCode, type, false);
            var isSelfie = false;
            if (type.EqualsIngoreCase(TypeSelfie))
            {
                if (string.IsNullOrEmpty(title))
                {
                    title = "YourFace".Translate();
                }

                if (string.IsNullOrEmpty(text))
                {
                    text = "DescriptionSelfie".Translate();
                }

                isSelfie = true;
            }
            else if (type.EqualsIngoreCase(TypePhotoId))
            {
                if (string.IsNullOrEmpty(title))
                {
                    title = "YourIdentification".Translate();
                }

                if (string.IsNullOrEmpty(text))
                {
                    text = "DescriptionId".Translate();
                }
            }
            else if (type.EqualsIngoreCase(TypePhotoId2))
            {
                if (string.IsNullOrEmpty(title))
                {
                    title = "YourIdentification2".Translate();
                }

                if (string.IsNullOrEmpty(text))
                {
                    text = "DescriptionId2".Translate();
                }
            }
            else if (type.EqualsIngoreCase(TypeAddressProof))
            {
                if (string.IsNullOrEmpty(title))
                {
                    title = "YourAddress".Translate();
                }

                if (string.IsNullOrEmpty(text))
                {
                    text = "DescriptionAddressProof".Translate();
                }
            }
            else if (type.EqualsIngoreCase(TypeAddressProof2))
            {
                if (string.IsNullOrEmpty(title))
                {
                    title = "YourAddress2".Translate();
                }

                if (string.IsNullOrEmpty(text))
                {
                    text = "DescriptionAddressProof2".Translate();
                }
            }

            // The explanation image path is made absolute from the endpoint for the access code,
            // and it is null when either the path or the endpoint is missing.
            var viewModel = new PhotoViewModel
            {
                AccessCode = CurrentAccessCode,
                Title = title,
                Photo = ImageSource.FromStream(() => stream),
                EnableNext = stream != null,
                DataAlreadyFilled = stream != null,
                Description = text,
                PageType = type,
                IsSelfie = isSelfie,
                AllowLibrary = nextModule.Config.AllowLibrary,
                DescriptiveTextHtml = nextModule.DescriptiveTextHtml,
                ExplanationImagePath = TryConcateImagePath(CurrentAccessCode, nextModule.ExplanationImagePath),
                AdditionalHelpHtml = nextModule.AdditionalHelpHtml,
                HasDescriptiveTextHtml = !string.IsNullOrEmpty(nextModule.DescriptiveTextHtml),
                ModuleModel = nextModule,
                GroupTitle = nextModule.GroupTitle,
                GroupTitleSub = nextModule.GroupTitleSub
            };

            var current = InitProgressHeader(nextModule.ModuleIdentifier, out var all);

            // Here Init runs before the header is added, while the form pages below add the header
            // before awaiting Init.
            var page = new PhotoPage { BindingContext = viewModel };
            page.Init();
            page.AddProgressHeader(all, current);
            return page;
        }

        private static async Task<ModelBoundContentPage> ProcessFormDocumentModule(FormDocumentModuleModel nextModule)
        {
            var dataModel = new FormDocumentViewModel
            {
                AccessCode = CurrentAccessCode,
                ModuleModel = nextModule,
                Title = nextModule.Title
            };

            var page = new FormDocumentPage { BindingContext = dataModel };
            var current = InitProgressHeader(nextModule.ModuleIdentifier, out var all);
            page.AddProgressHeader(all, current);

            await page.Init();
            return page;
        }

        private static async Task<ModelBoundContentPage> ProcessFormDataModule(FormDataModuleModel nextModule)
        {
            var dataModel = new FormDataViewModel
            {
                AccessCode = CurrentAccessCode,
                ModuleModel = nextModule,
                Title = nextModule.Title,
                EnableNext = true
            };

            var page = new FormDataPage { BindingContext = dataModel };
            var current = InitProgressHeader(nextModule.ModuleIdentifier, out var all);
            page.AddProgressHeader(all, current);

            await page.Init();
            return page;
        }

        /// <summary>
        /// SpecialFields come from the first FormDocument module in the config, if any, so every
        /// form data document page shares that module's special fields.
        /// </summary>
        private static async Task<ModelBoundContentPage> ProcessFormDataDocumentModule(FormDataDocumentModuleModel nextModule)
        {
            var viewModel = new FormDataDocumentViewModel
            {
                AccessCode = CurrentAccessCode,
                ModuleModel = nextModule,
                Title = nextModule.Title,
                EnableNext = true,
                SpecialFields = (ModuleHelper.CurrentModules.FirstOrDefault(x => x.ModuleType == ModuleType.FormDocument) as FormDocumentModuleModel)?.SpecialFields
            };

            var page = new FormDataDocumentPage { BindingContext = viewModel };

            var current = InitProgressHeader(nextModule.ModuleIdentifier, out var all);
            page.AddProgressHeader(all, current);

            await page.Init();
            return page;
        }

        /// <summary>
        /// Builds the last page; IgnoreTermAndCondtion marks the terms as already agreed. With
        /// documents on the finish page, one FinishDocumentPage listing every DocumentUpload and
        /// FormDocument module is built on the first call. Later calls return that same page with
        /// its original view model, so the view model built here is then unused. Without that mode,
        /// a new FinishPage is built on each call.
        /// </summary>
        private static async Task<ModelBoundContentPage> ProcessFinishModule(FinishModuleModel nextModule)
        {
            var viewModel = new FinishViewModel
            {
                AccessCode = CurrentAccessCode,
                ModuleModel = nextModule,
                Title = nextModule.Title,
                EnableNext = true
            };

            if (nextModule.IgnoreTermAndCondtion)
            {
                viewModel.IgnoreTermAndCondtion = true;

                viewModel.DoesAgreeTerms = true;
            }

            if (_processDocumentsInFinish)
            {
                // The cast requires every DocumentUpload module to be a DocumentUploadModuleModel;
                // any other class throws here.
                var documentModels = _current.MobileConfigDto.Modules.Where(x => x.ModuleType == ModuleType.DocumentUpload).Cast<DocumentUploadModuleModel>().ToList();

                var formDocumentModels = _current.MobileConfigDto.Modules.Where(x => x.ModuleType == ModuleType.FormDocument).ToList();
                if (_finishDocumentPage == null)
                {
                    var page = new FinishDocumentPage(documentModels, formDocumentModels) { BindingContext = viewModel };
                    var current = InitProgressHeader(nextModule.ModuleIdentifier, out var all);
                    page.AddProgressHeader(all, current);

                    await page.Init();

                    _finishDocumentPage = page;
                }

                return _finishDocumentPage;
            }
            else
            {
                var page = new FinishPage { BindingContext = viewModel };
                var current = InitProgressHeader(nextModule.ModuleIdentifier, out var all);
                page.AddProgressHeader(all, current);
                page.Init();
                return page;
            }
        }

        /// <summary>
        /// Information pages get no progress header.
        /// </summary>
        private static async Task<ModelBoundContentPage> ProcessInformationModule(InformationModuleModel nextModule)
        {
            var dataModel = new InformationViewModel
            {
                AccessCode = CurrentAccessCode,
                ModuleModel = nextModule,
                Title = nextModule.Title,
                EnableNext = true
            };

            var page = new InformationPage { BindingContext = dataModel };
            page.Init();
            return page;
        }

        /// <summary>
        /// The description comes from the login module stored by SetInitLoginModuleModel and is
        /// null when none was set. No Init call and no progress header are made here.
        /// </summary>
        private static async Task<ModelBoundContentPage> ProcessStatusModule(StatusModuleModel nextModule)
        {
            var dataModel = new StatusViewModel
            {
                AccessCode = CurrentAccessCode,
                ModuleModel = nextModule,
                Title = nextModule.Title,
                Description = InitLoginModuleModel?.Config?.Description
            };

            return new StatusPage { BindingContext = dataModel };
        }

        /// <summary>
        /// No progress header and no Init call are made for this page.
        /// </summary>
        private static async Task<ModelBoundContentPage> ProcessGeolocationTaggingModule(GeolocationTaggingModuleModel nextModule)
        {
            var dataModel = new GeolocationTaggingViewModel
            {
                AccessCode = CurrentAccessCode,
                ModuleModel = nextModule,
                Title = nextModule.Title
            };

            return new GeolocationTaggingPage { BindingContext = dataModel };
        }

        /// <summary>
        /// Called by Next when no module follows, after which navigation stops without pushing a
        /// page.
        /// </summary>
        private static async Task Finish()
        {
        }
        /// <summary>
        /// Numbers the modules that count toward progress: the filtered navigable list without
        /// status modules. all receives 1 to n, and the return value is the 1-based position of
        /// moduleIdentifier, or 0 when it is not in the list. Example: progress modules [A, B, C]
        /// and identifier B give all [1, 2, 3] and a result of 2. The match here is case-sensitive,
        /// unlike in navigation.
        /// </summary>
        private static int InitProgressHeader(string moduleIdentifier, out IList<int> all)
        {
            all = new List<int>();
            int res = 0;
            int current = 0;
            var progressModules = _current.MobileConfigDto.Modules.Where(x => x.ModuleType != ModuleType.Error && x.ModuleType != ModuleType.Status && !(_processDocumentsInFinish && FinishPageIncludeModules.Contains(x.ModuleType))).ToList();
            foreach (var item in FilterModulesWithCaseProperties(progressModules, CurrentModuleSharedInfoModel.CasePropertiesDic, _current.MobileConfigDto.CasePropertyRules).ToList())
            {
                current++;

                all.Add(current);

                if (item.ModuleIdentifier == moduleIdentifier)
                {
                    res = current;
                }
            }

            return res;
        }
        /// <summary>
        /// Applies show and hide rules based on case properties, and keeps a module that no rule
        /// names by identifier or title. For a named module, each ActionDetails key is split on the
        /// separator into expected values, one per rule source, and "*" matches anything. The first
        /// fully matching key sets the show flag by parsing its value as a bool, and a later rule
        /// can overwrite that flag. With no matching key, the module is hidden.
        /// </summary>
        private static IList<ModuleModel> FilterModulesWithCaseProperties(IList<ModuleModel> modules, IDictionary<string, string> casePropertyDic, IList<ModuleModelCasePropertyRule> casePropertyRules)
        {
            // get rule
            var rules = casePropertyRules.Where(x => x.ActionType == ModuleModelCasePropertyRuleActionType.ShowHideModule && x.Targets != null).ToList();
            // Without any show or hide rule, the list is returned as given.
            if (rules.Count == 0)
            {
                return modules;
            }

            List<ModuleModel> res = new List<ModuleModel>();
            foreach (var module in modules)
            {
                var moduleRules = rules.Where(x => x.Targets.Contains(module.ModuleIdentifier) || x.Targets.Contains(module.Title)).ToList();
                if (moduleRules.Count > 0)
                {
                    bool add = false;
                    foreach (var rule in moduleRules)
                    {
                        foreach (var pair in rule.ActionDetails)
                        {
                            var actions = pair.Key.ToStringArray("||||");
                            // A key whose part count differs from the rule's number of sources
                            // never matches.
                            bool equal = actions.Length == rule.Sources.Count;
                            if (equal)
                            {
                                for (int i = 0; i < rule.Sources.Count; i++)
                                {
                                    var propertyName = rule.Sources[i];
                                    var expectedValue = actions[i];
                                    // Example: sources [country, type] and key "GB||||*" match
                                    // when the country property equals "gb" in any case, whatever
                                    // the type property holds.
                                    if (expectedValue != "*")
                                    {
                                        if (!casePropertyDic.ContainsKey(propertyName) || !casePropertyDic[propertyName].EqualsIngoreCase(expectedValue))
                                        {
                                            equal = false;
                                        }
                                    }
                                }
                            }

                            if (equal)
                            {
                                if (rule.ActionType == ModuleModelCasePropertyRuleActionType.ShowHideModule)
                                {
                                    // A value that does not parse as a bool leaves the flag false,
                                    // which hides the module.
                                    bool.TryParse(pair.Value, out add);
                                }

                                // Only the first matching key of each rule is used.
                                break;
                            }
                        }
                    }

                    if (!add)
                    {
                        continue;
                    }
                }

                res.Add(module);
            }

            return res;
        }

        #region Config helper
        /// <summary>
        /// Selfie-prefixed identifiers never auto crop, whatever the config says, and unknown or
        /// non-upload identifiers give false.
        /// </summary>
        public static bool AutoCropingGet(string type)
        {
            if (ModuleFind(_current, type) is DocumentUploadModuleModel module)
            {
                return !type.StartsWithIgnoreCase(TypeSelfie) && module.Config.AutoCrop;
            }

            return false;
        }

        /// <summary>
        /// Changes the config object held in the session's module list, so later AutoCropingGet
        /// calls in the same session see the new value.
        /// </summary>
        public static void AutoCropingSet(string type, bool autoCrop)
        {
            if (ModuleFind(_current, type) is DocumentUploadModuleModel module)
            {
                module.Config.AutoCrop = autoCrop;
            }
        }

        public static IList<string> PhotoTypesGet()
        {
            return _current.MobileConfigDto.Modules.Where(x => x.ModuleType == ModuleType.DocumentUpload).Select(x => x.ModuleIdentifier).ToList();
        }

        /// <summary>
        /// Strips one leading marker character from the set shown, and only the first character is
        /// checked. Example: "*BR123" becomes "BR123", and "**BR" becomes "*BR".
        /// </summary>
        public static string TryCleanAccessCode(string accessCode)
        {
            if (accessCode?.Length > 0 && new[] { "*", "+", "-", "=", "_" }.Any(x => x.EqualsIngoreCase(accessCode.Substring(0, 1))))
            {
                return accessCode.Substring(1);
            }

            return accessCode;
        }
        #endregion

        #region helper
        /// <summary>
        /// True when the cleaned access code starts with the prefix, ignoring case. Example:
        /// "-br55" cleans to "br55" and returns true.
        /// </summary>
        public static bool CheckIsBokerAssisted()
        {
            if (string.IsNullOrEmpty(CurrentAccessCode))
            {
                return false;
            }

            return TryCleanAccessCode(CurrentAccessCode).IndexOf(BokerPrefix, StringComparison.OrdinalIgnoreCase) == 0;
        }
        private static async Task NavigationPushAsync(ContentPage page)
        {
            NavigationPage.SetHasNavigationBar(page, false);
            await Application.Current.MainPage.Navigation.PushAsync(page);
        }

        /// <summary>
        /// Every "/api" in the endpoint is removed before the path is appended. Example: base
        /// "x/api" with path "/p.png" gives "x/p.png".
        /// </summary>
        public static string TryConcateImagePath(string accessCode, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            var baseUrl = BaseBusiness.EndPointValue(accessCode);
            if (string.IsNullOrEmpty(baseUrl))
            {
                return null;
            }

            return $"{baseUrl.Replace("/api", "")}{path}";
        }
        #endregion

        #region Upload guid
        /// <summary>
        /// Records a finished upload; uploaded and total size are both set to size, so the record
        /// reads as complete.
        /// </summary>
        public static void PhotoGuidSet(string type, string guid, int size)
        {
            PhotoGuidDic[type] = new DocumentUploadModel
            {
                Type = type,
                Guid = guid,
                UploadedSize = size,
                TotalSize = size
            };
        }

        /// <summary>
        /// Returns null when nothing is recorded for the type.
        /// </summary>
        public static DocumentUploadModel PhotoGuidGet(string type)
        {
            if (PhotoGuidDic.ContainsKey(type))
            {
                return PhotoGuidDic[type];
            }

            return null;
        }

        public static bool PhotoGuidCheckExist(string type)
        {
            return PhotoGuidDic.ContainsKey(type);
        }
        #endregion

        #region Tasks
        /// <summary>
        /// Upload records per module identifier, written by submits and uploads and cleared by
        /// SetCurrent and ImproveUploadDocumentReset.
        /// </summary>
        public static readonly IDictionary<string, DocumentUploadModel> PhotoGuidDic = new Dictionary<string, DocumentUploadModel>();
        /// <summary>
        /// Ordered requests and background file tasks that later ordered requests wait for.
        /// </summary>
        private static readonly IList<Task> PreviousTasks = new List<Task>();
        /// <summary>
        /// Both start as completed tasks, so the first chained continuation runs at once.
        /// </summary>
        private static Task _previousTask = Task.Run(() => { });
        private static Task _previousFileTask = Task.Run(() => { });

        /// <summary>
        /// Creates a package only while the id is still 0. A failed or empty response stores -1,
        /// which is not 0, so later calls in the session do not create one.
        /// </summary>
        public static async Task ProcessPackage(WizardBusiness wizardBusiness, DocumentBusiness documentBusiness, string accessCode, QualityCheckModel qualityCheckModel)
        {
            if (_current.PackageId == 0)
            {
                var info = (await wizardBusiness.InfoGet(accessCode)).To(qualityCheckModel);
                info.AccessCode = accessCode;
                var create = await documentBusiness.CreatePackage(info);
                if (create == null || create.ReturnCode != ReturnCodes.Success)
                {
                    ModuleHelper.SetCurrentPackageId(-1);
                }
                else
                {
                    ModuleHelper.SetCurrentPackageId(create.PackageId);
                }
            }
        }

        /// <summary>
        /// Waits for every queued request and the current file task before the next ordered request
        /// starts. Requests are queued from the UI and from background uploads, so the list is
        /// only touched under its lock, and a request queued during the wait stays queued.
        /// </summary>
        public static async Task PreviousTasksWaitFinish()
        {
            List<Task> previousTasks;
            // A snapshot, so tasks can be added during the awaits without changing the list being
            // iterated.
            lock (PreviousTasks) previousTasks = PreviousTasks.ToList();

            foreach (var item in previousTasks)
            {
                if (!item.IsCompleted)
                {
                    await item;
                }
            }

            // Also waits for the latest chained file task, which may be newer than any task in the
            // snapshot.
            if (!_previousFileTask.IsCompleted)
            {
                await _previousFileTask;
            }

            // Removal runs only after every await succeeds, so an exception from an awaited task
            // leaves the snapshot tasks in the list.
            lock (PreviousTasks) previousTasks.ForEach(x => PreviousTasks.Remove(x));
        }

        /// <summary>
        /// Replaces the file task that the next ordered request waits for and that the next chained
        /// submit follows.
        /// </summary>
        public static void SetPreviousFileTask(Task task)
        {
            _previousFileTask = task;
        }

        /// <summary>
        /// Uploads the stored photo for one module and asks the server to verify and submit it,
        /// once earlier requests finish. A lower-cased guid built from the access code and a new
        /// Guid identifies the upload, and name and birthday come from stored info. On success the
        /// guid and size are recorded. Exceptions are logged, the file task is reset to a completed
        /// one, and null is returned.
        /// </summary>
        public static async Task<BaseResponseModel> IdentityUploadAndVerifyAndSubmit(CancellationToken cancelToken, WizardBusiness wizardBusiness, DocumentBusiness documentBusiness, string accessCode, string type, bool needSign,
            QualityCheckModel qualityCheckModel, ModuleModel moduleModel)
        {
            BaseResponseModel resModel = null;
            try
            {
                await PreviousTasksWaitFinish();

                var bytes = await wizardBusiness.InfoPhotoGetBytes(accessCode, type);
                var guid = $"{accessCode}_{Guid.NewGuid()}".ToLower();
                var size = bytes.Length;

                var info = await wizardBusiness.InfoGet(accessCode);

                var task = documentBusiness.IdentityUploadAndVerifyAndSubmit(bytes, new DocumentIdentityUploadAndVerifyModel
                {
                    AccessCode = accessCode,
                    ModuleIdentifier = type,
                    PackageId = _current.PackageId,
                    DateOfBirth = info.Birthday,
                    FirstName = info.FirstName,
                    LastName = info.LastName,
                    Guid = guid,
                    QualityCheckModel = qualityCheckModel,
                    NeedSign = needSign,
                    CaseStepId = moduleModel.CaseStepId,
                });

                // Registered before the await so that a concurrent ordered request waits for this
                // one.
                lock (PreviousTasks) PreviousTasks.Add(task);
                resModel = await task;

                if (resModel.ReturnCode == ReturnCodes.Success)
                {
                    PhotoGuidSet(type, guid, size);
                }
            }
            catch (Exception e)
            {
                // Resetting to a completed task lets later chained file work start at once.
                _previousFileTask = Task.Run(() => { });

                LogHelper.LogError(e);
            }

            return resModel;
        }

        /// <summary>
        /// Ordered submit that waits for earlier work, registers this submit, and returns its
        /// response.
        /// </summary>
        public static async Task<BaseResponseModel> DocumentSubmit(WizardBusiness wizardBusiness, DocumentBusiness documentBusiness, DocumentSubmitModel model, Action successAction = null, Action errorAction = null)
        {
            await PreviousTasksWaitFinish();

            var task = ProcessDocumentSubmit(wizardBusiness, documentBusiness, model, successAction, errorAction);

            lock (PreviousTasks) PreviousTasks.Add(task);

            return await task;
        }

        public static void DocumentSubmitStart(WizardBusiness wizardBusiness, DocumentBusiness documentBusiness, DocumentSubmitModel model, Action successAction = null, Action errorAction = null)
        {
            // Submits are chained after the current file task, which is replaced at once, so
            // background document submits run one at a time in call order.
            _previousFileTask = _previousFileTask.ContinueWith((task1) =>
            {
                return Task.Run(async () => { await ProcessDocumentSubmit(wizardBusiness, documentBusiness, model, successAction, errorAction); });
            }).Unwrap();

            // Registered so that ordered requests also wait for this submit.
            lock (PreviousTasks) PreviousTasks.Add(_previousFileTask);
        }

        /// <summary>
        /// Reads the stored file for the module and submits it inside a BackgroundTask scope. Any
        /// earlier upload for the module is cancelled and its record replaced. A missing path or an
        /// empty stream returns null without calling the server. Callbacks are posted to the main
        /// thread: success after a Success return code, and error otherwise or on an exception.
        /// </summary>
        private static async Task<BaseResponseModel> ProcessDocumentSubmit(WizardBusiness wizardBusiness, DocumentBusiness documentBusiness, DocumentSubmitModel model, Action successAction, Action errorAction)
        {
            try
            {
                using (new BackgroundTask())
                {
                    var type = model.ModuleIdentifier;
                    var guid = model.Guid;
                    var accessCode = model.AccessCode;

                    ImproveUploadDocumentReset(type);

                    var uploadModel = new DocumentUploadModel { Type = type, Guid = guid };

                    var info = await wizardBusiness.InfoGet(accessCode);
                    var filePath = info.DocumentGet(type);
                    if (string.IsNullOrEmpty(filePath))
                    {
                        return null;
                    }

                    byte[] data;
                    using (var stream = await wizardBusiness.InfoPhotoGet(accessCode, type, model.IsVideo))
                    {
                        if (stream == null || stream.Length == 0)
                        {
                            return null;
                        }

                        data = stream.ReadToEnd();
                    }

                    var size = data.Length;
                    uploadModel.TotalSize = size;

                    // Recorded before the submit with TotalSize set and UploadedSize at zero, so
                    // it reads as in progress until a success adds the size.
                    PhotoGuidDic[type] = uploadModel;

                    var response = await documentBusiness.Submit(data, model);
                    if (response.ReturnCode == ReturnCodes.Success)
                    {
                        uploadModel.UploadedSize += size;

                        if (successAction != null)
                        {
                            Device.BeginInvokeOnMainThread(successAction);
                        }
                    }
                    else if (errorAction != null)
                    {
                        Device.BeginInvokeOnMainThread(errorAction);
                    }

                    return response;
                }
            }
            catch (Exception e)
            {
                _previousFileTask = Task.Run(() => { });

                LogHelper.LogError(e);
                if (errorAction != null)
                {
                    Device.BeginInvokeOnMainThread(errorAction);
                }
            }

            return null;
        }

        /// <summary>
        /// Large file variant, chained like DocumentSubmitStart. Instead of reading bytes into
        /// memory, it passes the file path, sizes and callbacks to documentBusiness.Upload. For
        /// video, the file name gets the video extension and the path is resolved from that name.
        /// </summary>
        public static void DocumentSubmitStartForBigFile(WizardBusiness wizardBusiness, DocumentBusiness documentBusiness, DocumentSubmitModel model, Action successAction = null, Action errorAction = null, Action<double> progressAction = null)
        {
            _previousFileTask = _previousFileTask.ContinueWith((task1) =>
            {
                return Task.Run(async () =>
                {
                    try
                    {
                        using (new BackgroundTask())
                        {
                            var type = model.ModuleIdentifier;
                            var guid = model.Guid;
                            var accessCode = model.AccessCode;

                            ImproveUploadDocumentReset(type);

                            var uploadModel = new DocumentUploadModel { Type = type, Guid = guid };

                            var info = await wizardBusiness.InfoGet(accessCode);
                            var filePath = info.DocumentGet(type);
                            if (string.IsNullOrEmpty(filePath))
                            {
                                return;
                            }

                            var size = 0;
                            using (var stream = await wizardBusiness.InfoPhotoGet(accessCode, type, model.IsVideo))
                            {
                                if (stream == null || stream.Length == 0)
                                {
                                    return;
                                }

                                // Convert.ToInt32 throws for a stream longer than int.MaxValue
                                // bytes, which lands in the catch below and reports an error.
                                size = Convert.ToInt32(stream.Length);
                            }

                            uploadModel.TotalSize = size;

                            PhotoGuidDic[type] = uploadModel;

                            if (model.IsVideo)
                            {
                                model.FileName = $"{filePath}.{ConstantHelper.VideoExtension}";
                                filePath = wizardBusiness.FilePathGet(model.FileName);
                            }

                            // The chained task ends once this call returns.
                            documentBusiness.Upload(model, uploadModel, size, filePath, successAction, errorAction, progressAction);
                        }
                    }
                    catch (Exception e)
                    {
                        _previousFileTask = Task.Run(() => { });

                        LogHelper.LogError(e);
                        if (errorAction != null)
                        {
                            Device.BeginInvokeOnMainThread(errorAction);
                        }
                    }
                });
            }).Unwrap();

            lock (PreviousTasks) PreviousTasks.Add(_previousFileTask);
        }

        /// <summary>
        /// Ordered device address update. Errors are logged and the file task is reset.
        /// </summary>
        public static async Task ProcessUpdateDeviceAddress(IdentityBusiness identityBusiness, IdentityUpdateDeviceAddressModel model)
        {
            try
            {
                await PreviousTasksWaitFinish();

                var task = identityBusiness.UpdateDeviceAddress(model);

                lock (PreviousTasks) PreviousTasks.Add(task);

                await task;
            }
            catch (Exception e)
            {
                _previousFileTask = Task.Run(() => { });

                LogHelper.LogError(e);
            }
        }

        /// <summary>
        /// Ordered form data submit that returns null on an exception.
        /// </summary>
        public static async Task<FormDataSubmitResponseModel> ProcessFormDataSubmit(FormDataBusiness formDataBusiness, FormDataSubmitModel model)
        {
            FormDataSubmitResponseModel res = null;

            try
            {
                await PreviousTasksWaitFinish();

                var task = formDataBusiness.Submit(model);
                lock (PreviousTasks) PreviousTasks.Add(task);

                res = await task;
            }
            catch (Exception e)
            {
                _previousFileTask = Task.Run(() => { });

                LogHelper.LogError(e);
            }

            return res;
        }

        /// <summary>
        /// Ordered form data document submit that returns null on an exception.
        /// </summary>
        public static async Task<FormDataDocumentSubmitResponseModel> ProcessFormDataDocumentSubmit(FormDataDocumentBusiness formDataDocumentBusiness, FormDataDocumentSubmitModel model)
        {
            FormDataDocumentSubmitResponseModel res = null;

            try
            {
                await PreviousTasksWaitFinish();

                var task = formDataDocumentBusiness.Submit(model);
                lock (PreviousTasks) PreviousTasks.Add(task);

                res = await task;
            }
            catch (Exception e)
            {
                _previousFileTask = Task.Run(() => { });

                LogHelper.LogError(e);
            }

            return res;
        }

        /// <summary>
        /// Cancels a running upload for the module when its record has a cancellation source, then
        /// forgets the record so a new one can replace it.
        /// </summary>
        public static void ImproveUploadDocumentReset(string type)
        {
            var model = PhotoGuidGet(type);
            if (model != null)
            {
                model.CancellationTokenSource?.Cancel();
                PhotoGuidDic.Remove(type);
            }
        }
        #endregion
    }
}
