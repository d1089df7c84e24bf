/*
 * Provides the non-generic base for the app's content pages. A page keeps two lists, case property
 * validations and case property rules, which subclasses register and later run in registration
 * order through overridable per-item hooks. The back button is handed to App.NavigationBack and
 * the press is always reported as handled. IsFinal is derived from the progress header list so
 * subclasses can tell the last step from the others. The abstract progress, cache and view-model
 * members are implemented by ModelBoundContentPage<TViewModel>.
 */
using KnowYourCustomer.Businesses;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Infrastructure.Behaviors;
using KnowYourCustomer.ViewModels;
using KnowYourCustomer.Views.Control;
using KnowYourCustomer.Views.Modal;
using TALNEVEX.Mobile.Modules;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.Page;

namespace KnowYourCustomer.Views
{
    public abstract class ModelBoundContentPage : ContentPage
    {
        /// <summary>
        /// 於提交/驗證時，封鎖返回鍵. 目前使用範圍: 照片確認頁
        /// </summary>
        public bool BanBack { get; set; }
        /// <summary>
        /// 單純是否正在處理部分中，若是，不讓按返回鍵，以解決 進度小畫面 (資料上傳或驗證) 消失. 目前使用範圍: Child / Idcard / Face / Appraisal
        /// </summary>
        public bool IsProcessing { get; set; }

        public WizardBusiness WizardBusiness = new WizardBusiness();
        /// <summary>
        /// Registration order is kept and is the order the Process methods walk; the Add methods
        /// below skip an item already present by Contains, so what counts as a duplicate is
        /// whatever the type's Equals decides.
        /// </summary>
        private readonly IList<ModuleModelCasePropertyValidation> _moduleModelCasePropertyValidations = new List<ModuleModelCasePropertyValidation>();
        private readonly IList<ModuleModelCasePropertyRule> _moduleModelCasePropertyRules = new List<ModuleModelCasePropertyRule>();

        protected override bool OnBackButtonPressed()
        {
            // Returning true tells Xamarin.Forms the press was handled, so the platform's own pop
            // never runs and App.NavigationBack alone decides what happens.
            App.NavigationBack(this);
            return true;
        }

        public abstract Task CacheSave();
        public abstract BaseViewModel GetViewModel();
        /// <summary>
        /// Default bodies have no await, so the returned tasks are already complete.
        /// </summary>
        public virtual async Task CleanUp() { }
        public virtual async Task RefreshData() { }

        #region 功能定義 - 處理常見的案件屬性驗證(ValidationBase)
        public virtual async Task<bool> ProcessCasePropertyValidation(ModuleModelCasePropertyValidation validation, bool showMessage)
        {
            // Default passes every validation, so ProcessCasePropertyValidations returns true
            // unless a subclass overrides this.
            return true;
        }
        #endregion

        #region 功能定義 - 處理常見的案件屬性規則(ModuleModelCasePropertyRule)
        public virtual void ProcessCasePropertyRule(ModuleModelCasePropertyRule rule)
        {
        }
        #endregion

        #region 功能定義 - 處理常見的進度指示(Final:Submit / Others:Process)
        /// <summary>
        /// In ModelBoundContentPage&lt;TViewModel&gt;, progress false selects the activity
        /// indicator, true the progress bar, and null only toggles the sender's IsEnabled.
        /// </summary>
        public abstract void ProcessStart(object sender, bool? progress = null);
        public abstract void ProcessEnd(object sender, bool? progress = null);
        #endregion

        #region 功能定義 - 處理常見的案件屬性驗證(ValidationBase) / 案件屬性規則(ModuleModelCasePropertyRule) / 進度指示(Final:Submit / Others:Process)
        protected void AddModuleModelCasePropertyValidation(ModuleModelCasePropertyValidation validation)
        {
            if (!_moduleModelCasePropertyValidations.Contains(validation))
                _moduleModelCasePropertyValidations.Add(validation);
        }

        protected void AddModuleModelCasePropertyRule(ModuleModelCasePropertyRule rule)
        {
            if (!_moduleModelCasePropertyRules.Contains(rule))
                _moduleModelCasePropertyRules.Add(rule);
        }

        protected async Task<bool> ProcessCasePropertyValidations(bool showMessage)
        {
            // Stops at the first validation that fails, so later ones are not run and cannot show
            // messages; an empty list yields true.
            foreach (var propertyValidation in _moduleModelCasePropertyValidations)
                if (!await ProcessCasePropertyValidation(propertyValidation, showMessage))
                    return false;
            return true;
        }

        protected void ProcessCasePropertyRules()
        {
            // Every rule runs in registration order and no result is collected, so a rule acts
            // only through side effects in the override.
            foreach (var propertyRule in _moduleModelCasePropertyRules)
                ProcessCasePropertyRule(propertyRule);
        }

        protected bool IsFinal { get; private set; }

        /// <summary>
        /// if current == all.LastOrDefault() then Final else Process
        /// </summary>
        /// <param name="all"></param>
        /// <param name="current"></param>
        public virtual void AddProgressHeader(IList<int> all, int current)
        {
            // Example: all = [1, 2, 3] with current 3 gives IsFinal true, current 2 gives false.
            // For an empty list LastOrDefault returns 0, so current 0 then counts as final.
            IsFinal = current == all.LastOrDefault();
        }


        #endregion
    }
}
