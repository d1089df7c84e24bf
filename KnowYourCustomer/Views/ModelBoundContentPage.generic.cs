/*
 * Adds the view-model-typed layer to the base page: the page's BindingContext is read back as
 * TViewModel, and the constructor sets the back button title, an optional Help toolbar item, the
 * iOS safe area and, when App.IsZallenor is set, a background colour. Entry validation behaviors
 * are gathered in Validations and judged together. Two busy overlays, an activity indicator and a
 * progress bar, are created lazily in the page's root AbsoluteLayout and switched by ProcessStart
 * and ProcessEnd, and while either is active the back button is swallowed. CacheSave hands
 * whatever CacheModelBuild returns to the view model.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using KnowYourCustomer.Views.Control;
using System.Collections.Generic;
using KnowYourCustomer.Helpers;
using System;
using Common.XamarinForms.Platform;
using KnowYourCustomer.ViewModels;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Infrastructure.Behaviors;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.Page;
using TALNEVEX.Mobile.Modules;
using KnowYourCustomer.Views.Modal;

namespace KnowYourCustomer.Views
{
    public abstract class ModelBoundContentPage<TViewModel> : ModelBoundContentPage
        where TViewModel : BaseViewModel
    {
        static readonly IFileHelper FileHelper = DependencyService.Get<IFileHelper>();

        protected ModelBoundContentPage()
        {
            // Runs before the derived constructor, so Content is not set yet; this is why the
            // overlays are built on first use rather than here.
            BackButtonPrepare();
            HelpButtonPrepare();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            if (App.IsZallenor)
                BackgroundColor = Color.FromHex("f2f5fa");
        }

        private MyActivityIndicator _contentViewCommonActivityIndicator;

        protected MyProgress ContentViewCommonProgressBar;

        protected readonly List<ValidationEntryBaseBehavior> Validations = new List<ValidationEntryBaseBehavior>();

        /// <summary>
        /// Null when no binding context is set or it is of another type; CommonProgressBarShow,
        /// CommonProgressBarHide and OnBackButtonPressed read ViewModel.IsBusy, so a TViewModel
        /// must be bound before they run.
        /// </summary>
        protected TViewModel ViewModel => base.BindingContext as TViewModel;

        /// <summary>
        /// Hides the base property with a write-only typed setter, so assignments are type-checked
        /// and reads go through ViewModel; OnPropertyChanged without an argument takes the caller
        /// name, BindingContext.
        /// </summary>
        public new TViewModel BindingContext
        {
            set
            {
                base.BindingContext = value;
                OnPropertyChanged();
            }
        }

        #region 雜項
        protected void BackButtonPrepare()
        {
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, TranslateExtension.Translate("Back"));
        }

        void HelpButtonPrepare()
        {
            // The login page never gets a Help item.
            if (this is Modular.LoginPageXaml)
                return;

            // A null help config and Enabled false both leave the toolbar unchanged.
            if (ModuleHelper.CurrentHelpConfigModel?.Enabled ?? false)
            {
                var help = new ToolbarItem
                {
                    Icon = "icon_info.png",
                    Text = TranslateExtension.Translate("Help"),
                    Command = new Command(async () =>
                    {
                        // A new help page is built and pushed modally on each tap.
                        await Navigation.PushModalAsync(HelpPageXaml.Build());
                    })
                };
                ToolbarItems.Add(help);
            }
        }
        #endregion
        #region 驗證
        // 加入驗證
        protected void ValidationAdd(params ValidationEntryBaseBehavior[] paras)
        {
            // Duplicates are not filtered here, unlike the case property lists in the base page.
            Validations.AddRange(paras);
        }
        // 判定驗證通過與否
        protected bool Validate()
        {
            // An empty list counts as valid.
            return Validations.All(x => x.IsValid);
        }
        // 是否驗證中 (如有驗證中則不執行)
        protected bool CheckIsValidating()
        {
            return Validations.Any(x => x.IsValidating);
        }
        #endregion

        #region User Feedback

        #region A. CommonActivityIndicator
        // 準備進度圓球
        protected void CommonPrepareActivityIndicator()
        {
            // Created once; later calls reuse the same overlay.
            if (_contentViewCommonActivityIndicator == null)
            {
                // The overlay needs an AbsoluteLayout root; with any other Content the method
                // returns without creating one.
                var layout = Content as AbsoluteLayout;
                if (layout == null)
                    return;

                var activityIndicator = new MyActivityIndicator();
                // Proportional bounds (0, 0, 1, 1) with AbsoluteLayoutFlags.All stretch the
                // overlay across the whole layout, and adding it last places it above the existing
                // children.
                AbsoluteLayout.SetLayoutBounds(activityIndicator, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(activityIndicator, AbsoluteLayoutFlags.All);
                layout.Children.Add(activityIndicator);
                _contentViewCommonActivityIndicator = activityIndicator;
            }
        }
        // 秀出進度圓球
        public void CommonActivityIndicatorShow()
        {
            // IsProcessing is set before the indicator shows, so OnBackButtonPressed blocks back
            // from this point.
            IsProcessing = true;
            CommonPrepareActivityIndicator();
            _contentViewCommonActivityIndicator.RunningSet(true);
        }
        // 卸載進度圓球
        public void CommonActivityIndicatorHide()
        {
            // Null-conditional, so hiding before any show only clears IsProcessing.
            _contentViewCommonActivityIndicator?.RunningSet(false);
            IsProcessing = false;
        }
        #endregion
        #region B. CommonProgressBar
        // 準備進度條
        protected void CommonPrepareProgressBar()
        {
            if (ContentViewCommonProgressBar == null)
            {
                var layout = Content as AbsoluteLayout;
                if (layout == null)
                    return;

                var progressBar = new MyProgress(null);
                AbsoluteLayout.SetLayoutBounds(progressBar, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(progressBar, AbsoluteLayoutFlags.All);
                layout.Children.Add(progressBar);
                ContentViewCommonProgressBar = progressBar;
            }
        }
        // 秀出進度條
        protected void CommonProgressBarShow()
        {
            CommonPrepareProgressBar();
            // Each show restarts the bar at 0.
            ContentViewCommonProgressBar.Report(0);
            // IsBusy and App.NavigationDisable together keep the user on the page while the bar
            // runs; CommonProgressBarHide reverses both.
            ViewModel.IsBusy = true;
            App.NavigationDisable();
        }
        // 卸載進度條
        protected void CommonProgressBarHide()
        {
            // If no bar was ever created, hiding leaves IsBusy and navigation unchanged.
            if (ContentViewCommonProgressBar == null)
                return;
            ContentViewCommonProgressBar.IsVisible = false;
            ViewModel.IsBusy = false;
            App.NavigationEnable();
        }
        // 若正在顯示進度條，則按返回鍵無效
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the press; otherwise the base passes it to
            // App.NavigationBack.
            if (ViewModel.IsBusy || IsProcessing)
                return true;
            return base.OnBackButtonPressed();
        }
        // 顯示進度條的百分比
        protected void CommonProgressBarReport(double progress)
        {
            // Posted to the main thread so progress callbacks from background work can update the
            // bar.
            Device.BeginInvokeOnMainThread(() => ContentViewCommonProgressBar.Report(progress));
        }
        #endregion

        #endregion
        #region 進度指示
        public override void ProcessStart(object sender, bool? progress = null)
        {
            // The triggering control is disabled for the duration of the work to stop repeat taps,
            // and ProcessEnd enables it again.
            if (sender is Xamarin.Forms.VisualElement element)
                element.IsEnabled = false;
            if (progress == false)
                CommonActivityIndicatorShow();
            else if (progress == true)
                CommonProgressBarShow();
        }

        public override void ProcessEnd(object sender, bool? progress = null)
        {
            if (sender is Xamarin.Forms.VisualElement element)
                element.IsEnabled = true;
            if (progress == false)
                CommonActivityIndicatorHide();
            else if (progress == true)
                CommonProgressBarHide();
        }
        #endregion
        #region 案件
        public override async Task CacheSave()
        {
            // CacheModelBuild returns null by default, so a page that does not override it passes
            // null to the view model.
            await ViewModel.CacheSave(CacheModelBuild());
        }

        public override BaseViewModel GetViewModel()
        {
            return ViewModel;
        }

        protected virtual object CacheModelBuild()
        {
            return null;
        }
        #endregion
        #region ValidationBase
        // 設定是否驗證通過
        protected void ValidationSetIsValid(ModuleModelCasePropertyValidation validation, bool isValid)
        {
            // Every case property behavior tied to this validation is updated, matched by
            // reference equality, not only the first.
            var validations = Validations.Where(x => x is ValidationEntryCasePropertyValidationBehavior).ToList();
            foreach (ValidationEntryCasePropertyValidationBehavior behaviour in validations)
            {
                if (validation == behaviour.Validation)
                    behaviour.IsValid = isValid;
            }
        }
        // 驗證但是不通過時，跳出驗證錯誤訊息
        protected async Task<bool> ValidationPopErrorMessage()
        {
            // Only the first failing behavior is reported: the method returns true after its
            // message and false when none fail. An empty ErrorMessage falls back to TryNotifyError
            // with null arguments.
            var validations = Validations.Where(x => x is ValidationEntryCasePropertyValidationBehavior && !x.IsValid).ToList();
            foreach (ValidationEntryCasePropertyValidationBehavior behaviour in validations)
            {
                if (string.IsNullOrEmpty(behaviour.Validation.ErrorMessage))
                    await NotifyHelper.TryNotifyError(null, null, null);
                else
                    await NotifyHelper.TryNotifyErrorMessage(behaviour.Validation.ErrorMessage);
                return true;
            }
            return false;
        }
        #endregion
    }
}
