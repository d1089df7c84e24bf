/*
 * Drives the login step of a wizard-style customer journey. On first appearance, once the location
 * and other permission checks pass, it loads login settings for the configured customer identifier
 * and fills the view model with the description, the date-of-birth requirement and the help
 * settings. The login button validates input, checks location, builds a quality check model and
 * calls the identity service; a successful response goes to ModuleHelper and the wizard advances.
 * The sign-up button derives an access code from a configured prefix and starts a journey instead.
 * A static DataViewModel cache, shared by every instance, is fed back into ModuleHelper.Next so
 * the wizard can resume; it is cleared on successful login and by CompulsoryRefresh.
 */
namespace KnowYourCustomer.Views.Modular
{
    using Helpers;
    using TALNEVEX.Mobile.Core;
    using TALNEVEX.Mobile.Core.Models;
    using TALNEVEX.Mobile.Modules;
    using Businesses;
    using Infrastructure;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Common.XamarinForms.Platform;
    using Modal;
    using Xamarin.Forms;
    using ViewModels.Wizard;

    public abstract class LoginPageXaml : ModelBoundContentPage<LoginViewModel>
    {
        private readonly ILocalize _localize = DependencyService.Get<ILocalize>();
        /// <summary>
        /// Static, so it outlives any one page instance; it holds the last result of Next, and when
        /// it is non-null Init enables the Next button.
        /// </summary>
        private static DataViewModel _cacheDataViewModel;
        protected readonly IdentityBusiness IdentityBusiness = new IdentityBusiness();
        protected readonly SignUpBusiness SignUpBusiness = new SignUpBusiness();
        private HelpConfigModel _helpConfigModel;
        /// <summary>
        /// Set only after LoginInit returns; while it is false and a date of birth is required, the
        /// login button does nothing.
        /// </summary>
        protected bool LoginInitPerformed;
        /// <summary>
        /// True while the permission checks and LoginInit run; every exit path of Init resets it to
        /// false.
        /// </summary>
        protected bool LoginInitPerforming;

        /// <summary>
        /// One-shot flag that OnAppearing consumes to run Init once.
        /// </summary>
        public bool NeedInit { get; set; }

        /// <summary>
        /// The class is abstract, so the instance comes from TypeHelper.Create; a fresh
        /// LoginViewModel is bound before the page is returned.
        /// </summary>
        public static LoginPageXaml Build()
        {
            var result = TypeHelper.Create<LoginPageXaml>();
            result.BindingContext = new LoginViewModel();

            return result;
        }

        protected async void Language_OnTapped(object sender, EventArgs e)
        {
            // Carries the access code typed so far into the language page.
            await Navigation.PushModalAsync(new LanguagePage
            {
                AccessCode = ViewModel.AccessCode
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (NeedInit)
            {
                // Cleared before awaiting Init, so another OnAppearing during the await does not
                // start a second Init.
                NeedInit = false;
                await Init();
            }
        }

        /// <summary>
        /// Empty hook; subclasses receive the full login init model here to handle terms and
        /// conditions.
        /// </summary>
        protected virtual void ProcessTermsAndConditions(LoginModuleModel moduleModel)
        {
        }

        /// <summary>
        /// Setup runs only when the configuration has a customer identifier. A failed permission
        /// check leaves Init early with no login settings loaded. On any exception the error is
        /// logged and shown, then Init awaits itself again, so it repeats until a pass completes
        /// without throwing.
        /// </summary>
        public virtual async Task Init()
        {
            CommonPrepareActivityIndicator();

            // Normalises null to an empty string so the access code is always a string after Init.
            if (ViewModel.AccessCode == null)
                ViewModel.AccessCode = string.Empty;

            // A cached wizard model from an earlier Next means the journey can resume, so Next is
            // enabled straight away.
            if (_cacheDataViewModel != null)
            {
                ViewModel.EnableNext = true;
            }

            try
            {
                var customerIdentifier = App.MyConfig?.CustomerIdentifier;
                if (!string.IsNullOrEmpty(customerIdentifier))
                {
                    LoginInitPerforming = true;
                    // NOTE: Check Geo Permission first
                    if (!await PermissionHelper.ProcessLocationEnabled())
                    {
                        LoginInitPerforming = false;
                        return;
                    }

                    if (!await PermissionHelper.ProcessAll())
                    {
                        LoginInitPerforming = false;
                        return;
                    }

                    LocationCache.Default.Load();

                    var loginInitModel = await IdentityBusiness.LoginInit(customerIdentifier, "A");
                    // A missing config falls back to not requiring a date of birth.
                    ViewModel.RequireDateOfBirth = loginInitModel.Config?.RequireDateOfBirth ?? false;
                    ProcessDescription(loginInitModel.Config?.Description);
                    ProcessTermsAndConditions(loginInitModel);
                    LoginInitPerformed = true;
                    _helpConfigModel = loginInitModel.Config?.HelpConfig;

                    LoginInitPerforming = false;

                    // Called only after the view model and flags are updated, so ModuleHelper
                    // receives the same model this page was filled from.
                    ModuleHelper.SetInitLoginModuleModel(loginInitModel);
                }

                // Sits outside the identifier check, so a help config kept from an earlier Init on
                // this instance still enables help.
                if (_helpConfigModel != null)
                {
                    ViewModel.IsHelpable = true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                LoginInitPerforming = false;
                await NotifyHelper.TryNotifyError("ErrorInitApp");
                await Init();
            }
        }

        protected void ProcessDescription(string description)
        {
            ViewModel.Description = description;
        }

        protected async void ButtonLogin_OnClicked(object sender, EventArgs e)
        {
            // Returns silently, with no message, until LoginInit has supplied the settings that
            // made the date of birth required.
            if (ViewModel.RequireDateOfBirth && !LoginInitPerformed)
            {
                return;
            }

            // Checks run in order (access code present, date valid, date present), and only the
            // first failure is shown.
            if (string.IsNullOrEmpty(ViewModel.AccessCode))
            {
                await NotifyHelper.TryNotifyError("ErrorMessageLoginAccessCodeRequired");
                return;
            }

            if (ViewModel.RequireDateOfBirth && ViewModel.DateOfBirthInValid)
            {
                await NotifyHelper.TryNotifyError("ErrorMessageLoginBirthDateInvalid");
                return;
            }

            if (ViewModel.RequireDateOfBirth && ViewModel.DateOfBirth == null)
            {
                await NotifyHelper.TryNotifyError("LoginDateOfBirthRequired");
                return;
            }

            CommonActivityIndicatorShow();

            bool? locationEnabled;
            try
            {
                // Three outcomes: null stops silently, false asks whether to continue without
                // location, and true proceeds. Because null has returned by this point,
                // locationEnabled.Value below cannot throw.
                locationEnabled = await PermissionHelper.CheckLocation();
                if (locationEnabled == null)
                {
                    CommonActivityIndicatorHide();
                    return;
                }

                if (locationEnabled == false &&
                    !await NotifyHelper.TryNotifyYesOrNo("MessageErrorNoLocation"))
                {
                    CommonActivityIndicatorHide();
                    return;
                }

                // Copied before the request because a successful login clears these view model
                // fields, and SetCurrent still needs them.
                var accessCode = ViewModel.AccessCode;
                var viewModelDateOfBirth = ViewModel.DateOfBirth != null
                    ? DateTimeHelper.FormatDate(ViewModel.DateOfBirth.Value)
                    : null;

                // Next stays disabled during the request, and only the success branch turns it
                // back on.
                ViewModel.EnableNext = false;

                try
                {
                    var qualityCheckModel = await QualityCheckHelper.BuildDefault(locationEnabled.Value);

                    // When no date is set, Convert.ToDateTime on a null nullable date yields
                    // DateTime.MinValue, so the service always receives a date together with the
                    // DateOfBirthRequired flag.
                    var loginResponse = await IdentityBusiness.Login(new IdentityLoginModel
                    {
                        AccessCode = accessCode,
                        DateOfBirth = Convert.ToDateTime(ViewModel.DateOfBirth),
                        DateOfBirthRequired = ViewModel.RequireDateOfBirth,
                        AppVersion = _localize.GetAppVersion(),
                        QualityCheckModel = qualityCheckModel,
                        Language = TranslateExtension.GetTranlationLanguage()
                    });

                    // Any response with Success == false goes to the error branch below; one that
                    // sent no error type shows the generic login error.
                    if (loginResponse != null && loginResponse.Success == false && loginResponse.LoginErrorType == null)
                    {
                        loginResponse.LoginErrorType = IdentityLoginResponseErrorType.Undefined;
                    }

                    // The error type becomes part of the resource key, e.g. Undefined gives
                    // "ErrorMessageLoginUndefined". A null response falls through to the final
                    // else branch and shows "LoginFailed".
                    if (loginResponse?.LoginErrorType != null)
                    {
                        await NotifyHelper.TryNotifyError("ErrorMessageLogin" + loginResponse.LoginErrorType);
                    }
                    else if (loginResponse?.Success == true)
                    {
                        // NOTE: Clean AccessCode on success
                        ViewModel.AccessCode = null;
                        // NOTE: Clean DOB on success
                        if (ViewModel.RequireDateOfBirth)
                        {
                            ViewModel.DateOfBirth = null;
                        }

                        ViewModel.EnableNext = true;

                        // The cache is dropped so Next starts the wizard from this login's
                        // response rather than a stale model.
                        _cacheDataViewModel = null;
                        ModuleHelper.SetCurrent(loginResponse, accessCode, viewModelDateOfBirth);
                        await Next();
                    }
                    else
                    {
                        ViewModel.EnableNext = false;
                        await NotifyHelper.TryNotifyError("LoginFailed");
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // Takes the text after the last "--", e.g. "Login failed--undefined" gives
                    // "undefined", which parses case-insensitively to Undefined. A message with no
                    // "--" is used whole. Text that does not parse is shown as a raw message.
                    var errorTypeText = ex.Message?.Split(new string[] { "--" }, StringSplitOptions.RemoveEmptyEntries)?.LastOrDefault();
                    if (Enum.TryParse(errorTypeText, true, out IdentityLoginResponseErrorType type))
                    {
                        await NotifyHelper.TryNotifyError("ErrorMessageLogin" + type);
                    }
                    else
                    {
                        await NotifyHelper.TryNotifyErrorMessage(errorTypeText);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                    await NotifyHelper.TryNotifyError("ErrorMessageLogin" + IdentityLoginResponseErrorType.ServiceException);
                }

                // Reached after every outcome the inner handlers dealt with, so the indicator is
                // hidden on errors as well as on success.
                CommonActivityIndicatorHide();
            }
            catch (Exception exception)
            {
                // Catches failures outside the inner try, such as in CheckLocation or the yes/no
                // prompt.
                LogHelper.LogError(exception);
                CommonActivityIndicatorHide();
                return;
            }
        }

        /// <summary>
        /// Only the Next button passes a sender, which brackets the call with ProcessStart and
        /// ProcessEnd. The login success path calls with none. The result is cast with "as", so a
        /// result that is not a DataViewModel leaves the cache null.
        /// </summary>
        private async Task Next(object sender = null)
        {
            if (sender != null)
            {
                ProcessStart(sender);
            }

            _cacheDataViewModel = await ModuleHelper.Next(
                WizardBusiness,
                ModuleHelper.TypeLogin,
                _cacheDataViewModel) as DataViewModel;

            if (sender != null)
            {
                ProcessEnd(sender);
            }
        }

        protected async void ButtonNext_OnClicked(object sender, EventArgs e)
        {
            await Next(sender);
        }

        public void CompulsoryRefresh()
        {
            // Makes the next Next call start without a cached model.
            _cacheDataViewModel = null;
        }

        /// <summary>
        /// Empty override, so the login page shows no progress header.
        /// </summary>
        public override void AddProgressHeader(IList<int> all, int current)
        {
        }

        protected async void ImageHelpIcon_OnTapped(object sender, EventArgs e)
        {
            if (_helpConfigModel == null)
            {
                return;
            }

            await Navigation.PushModalAsync(HelpPageXaml.Build(_helpConfigModel));
        }

        /// <summary>
        /// Any failure (no prefix, or a journey reply that is not Success) is logged and shown as a
        /// ServiceException login error, and the handler returns before the wizard moves.
        /// </summary>
        protected async void ButtonSignUp_OnClicked(object sender, EventArgs e)
        {
            CommonActivityIndicatorShow();

            try
            {
                // NOTE: The last prefix is of signup, the first prefix is of resume
                var prefix = TryGetPrefix();

                if (string.IsNullOrEmpty(prefix))
                {
                    throw new Exception("Can not match correct prefix");
                }

                // The access code is built from the chosen prefix and the configured customer
                // identifier, then used to fetch the journey.
                var accessCode = SignUpHelper.GenerateAccessCode(prefix, App.MyConfig.CustomerIdentifier);
                var loginResponse = await SignUpBusiness.GetJourney(accessCode);
                if (loginResponse.ReturnCode != TALNEVEX.Mobile.Core.ReturnCodes.Success)
                {
                    throw new Exception("An error happens when initializing sign up journey");
                }

                ModuleHelper.SetCurrent(loginResponse, accessCode, null, prefix);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                await NotifyHelper.TryNotifyError("ErrorMessageLogin" + IdentityLoginResponseErrorType.ServiceException);
                CommonActivityIndicatorHide();
                return;
            }

            // Runs only after SetCurrent succeeded. It passes "login" rather than TypeLogin, and
            // its result is not stored in the cache.
            await ModuleHelper.Next(
                WizardBusiness,
                "login");

            CommonActivityIndicatorHide();
        }

        /// <summary>
        /// An empty code, or one that starts with a letter or digit, takes the last prefix. One
        /// starting with another character, e.g. "#", takes the first prefix beginning with "#", or
        /// null if there is none, which makes the caller throw.
        /// </summary>
        private string TryGetPrefix()
        {
            var accessCode = ViewModel.AccessCode?.Trim();
            return string.IsNullOrEmpty(accessCode) || char.IsLetterOrDigit(accessCode[0])
                ? App.MyConfig.Prefixes.LastOrDefault()
                : App.MyConfig.Prefixes.FirstOrDefault(x => x.StartsWith(accessCode[0].ToString()));
        }
    }
}
