/*
 * Provides the control for a geolocation-tagging module on a finish-document page. Build creates
 * an instance through TypeHelper.Create and, if one is returned, runs Init. Init stores the page
 * and module and attaches a GeolocationTaggingViewModel whose SuccessAction calls back into the
 * page's UpdateStatus. Tapping the locate button may ask before replacing a location, then
 * brackets a modal page that shares the same view model with the page's ProcessStart and
 * ProcessEnd. Init must run before the tap handler, since the handler uses _page, _moduleModel and
 * ViewModel.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using KnowYourCustomer.Models;
using KnowYourCustomer.ViewModels.Module;
using KnowYourCustomer.Views.Modal;
using KnowYourCustomer.Views.Modular;
using TALNEVEX.Mobile.Modules;
using KnowYourCustomer.Helpers;

namespace KnowYourCustomer.Views.Control
{
    public abstract class GeolocationTaggingControlXaml : ControlBase
    {
        GeolocationTaggingModuleModel _moduleModel;
        FinishDocumentPage _page;

        #region Build

        /// <summary>
        /// Returns null without calling Init when TypeHelper.Create yields no instance, so callers
        /// must check the result.
        /// </summary>
        public static async Task<GeolocationTaggingControlXaml> Build(FinishDocumentPage page,
                                                                     GeolocationTaggingModuleModel module)
        {
            GeolocationTaggingControlXaml res = TypeHelper.Create<GeolocationTaggingControlXaml>();
            if (res != null)
            {
                await res.Init(page, module);
            }
            return res;
        }

        public async Task Init(FinishDocumentPage page, GeolocationTaggingModuleModel moduleModel)
        {
            _page = page;
            _moduleModel = moduleModel;

            // Navigation is read once here, so the view model keeps whatever Navigation this
            // control has when Init runs.
            ViewModel = new GeolocationTaggingViewModel
            {
                AccessCode = ModuleHelper.CurrentAccessCode,
                ModuleModel = _moduleModel,
                Title = _moduleModel.Title,
                SuccessAction = (() => { _page.UpdateStatus(); }),
                IsModal = true,
                Navigation = Navigation
            };
            BindingContext = ViewModel;

            // Only a finished cached status is restored; Init and InProgress are dropped so an
            // interrupted run does not show as pending.
            CommonStatus commonStatus = await ViewModel.CacheRecover<CommonStatus>();
            if (commonStatus != CommonStatus.Init && commonStatus != CommonStatus.InProgress)
            {
                ViewModel.CommonStatus = commonStatus;
            }
        }
        #endregion

        protected async void ButtonLocate_OnTapped(object sender, EventArgs e)
        {
            // If localization has already been acheived and the user wants to replace the existing location, seek their confirmation
            bool replaceDeclined = ((ViewModel.CommonStatus == CommonStatus.Success) &&(!(await NotifyHelper.TryNotifyYesOrNo("LocationReplaceWarning"))));
            if (replaceDeclined)
            {
                return;
            }
            // The same sender is passed to ProcessStart and ProcessEnd so the page can pair the
            // start and end of this run.
            _page.ProcessStart(sender);
            var page = new GeolocationTaggingModalPage
            {
                BindingContext = (ViewModel as GeolocationTaggingViewModel)
            };

            await Navigation.PushModalAsync(page);
            _page.ProcessEnd(sender);

            // The module's status is refreshed after the modal push and ProcessEnd.
            ModuleHelper.UpdateStatus(_moduleModel);
        }
    }
}
