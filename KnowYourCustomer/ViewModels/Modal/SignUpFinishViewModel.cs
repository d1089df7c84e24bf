/*
 * Waits for a submitted sign-up case to become ready, then finishes it. Process polls the case by
 * its common id every three seconds until the service reports ready or the timeout passes, then
 * requests an access code. A NoMobileSession reply is the success path and deletes the stored
 * wizard data, while a timeout or any other reply sets IsError. The page's rotation animation runs
 * for the whole attempt, and RetryCommand reruns Process.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using KnowYourCustomer.Businesses;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Views.Modal;
using Xamarin.Forms;
using TALNEVEX.Mobile.Core;
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;

namespace KnowYourCustomer.ViewModels.Modal
{
    public class SignUpFinishViewModel : BaseViewModel
    {
        private readonly SignUpBusiness _signUpBusiness = new SignUpBusiness();
        private readonly WizardBusiness _wizardBusiness = new WizardBusiness();
        private readonly SignUpFinishModalPageXaml _page;
        private readonly SignUpSubmitResponseModel _signUpSubmitResponseModel;
        private readonly int _timeoutSeconds;

        public SignUpFinishViewModel(SignUpFinishModalPageXaml page, FinishModuleModel finishModuleModel,
                    SignUpSubmitResponseModel signUpSubmitResponseModel) : base()
        {
            _page = page;
            _signUpSubmitResponseModel = signUpSubmitResponseModel;
            Title = finishModuleModel.ThankYou?.Title;
            Subtitle = finishModuleModel.ThankYou?.TitleSub;
            RetryCommand = new Command(() => Process());
            // A module timeout of zero or less falls back to ConstantHelper.DefaultTimeoutSeconds.
            _timeoutSeconds = finishModuleModel.TimeoutSeconds > 0 ? finishModuleModel.TimeoutSeconds : ConstantHelper.DefaultTimeoutSeconds;
            IsBusy = true;
        }

        public ICommand OkCommand => new Command(() => { App.GoToRoot(true); });

        public ICommand RetryCommand { get; }

        public async void Process()
        {
            IsBusy = true;
            _page.RotateStart();
            IsError = false;
            var checkSeconds = 0;

            // Time is counted from the fixed 3-second delays, not from a clock, so the time a
            // query takes is not included. With a 10-second timeout, queries run at counted
            // seconds 0, 3, 6 and 9; checkSeconds then reaches 12 and the loop ends as a timeout.
            while (checkSeconds <= _timeoutSeconds)
            {
                var checkResponse = await _signUpBusiness.Query(new SignUpQueryModel
                {
                    CaseCommonId = _signUpSubmitResponseModel.CaseCommonId
                });

                if (checkResponse?.IsReady == true)
                    break;

                int delaySeconds = 3;
                await Task.Delay(delaySeconds * 1000);

                checkSeconds += delaySeconds;
            }

            // A ready reply breaks out while checkSeconds is still within the limit, so only an
            // exhausted loop lands here. IsBusy stays true on this path.
            if (checkSeconds > _timeoutSeconds)
            {
                IsError = true;
                _page.RotateStop();
                return;
            }

            var availableResponse = await _signUpBusiness.GenerateAccessCode(new GenerateAccessCodeModel
            {
                CaseCommonId = _signUpSubmitResponseModel.CaseCommonId
            });

            // A null response and every other return code count as an error.
            if (availableResponse?.ReturnCode == ReturnCodes.NoMobileSession)
            {
                IsBusy = false;
                // need to clean up the account.
                _wizardBusiness.InfoDataDelete();
            }
            else
            {
                IsError = true;
            }

            _page.RotateStop();
        }
    }
}
