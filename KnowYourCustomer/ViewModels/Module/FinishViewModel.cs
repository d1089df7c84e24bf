/*
 * Holds two bindable flags for the finish step of a wizard typed to FinishModuleModel. Each setter
 * stores its value and raises PropertyChanged on every assignment.
 */
using KnowYourCustomer.ViewModels.Wizard;
using TALNEVEX.Mobile.Modules;
using System.Runtime.CompilerServices;

namespace KnowYourCustomer.ViewModels.Module
{
    public class FinishViewModel : WizardBaseViewModel<FinishModuleModel>
    {
        private bool _doesAgreeTerms;
        private bool _ignoreTermAndCondtion;

        public bool DoesAgreeTerms
        {
            get { return _doesAgreeTerms; }
            set
            {
                _doesAgreeTerms = value;
                OnPropertyChanged(nameof(DoesAgreeTerms));
            }
        }

        /// <summary>
        /// Independent of DoesAgreeTerms; setting either flag leaves the other unchanged.
        /// </summary>
        public bool IgnoreTermAndCondtion
        {
            get { return _ignoreTermAndCondtion; }
            set
            {
                _ignoreTermAndCondtion = value;
                OnPropertyChanged(nameof(IgnoreTermAndCondtion));
            }
        }
    }
}
