/*
 * Wizard view model for FormDocumentModuleModel with two agreement flags, where setting the second
 * also sets the first.
 */
using KnowYourCustomer.ViewModels.Wizard;
using TALNEVEX.Mobile.Modules;
using System.Runtime.CompilerServices;

namespace KnowYourCustomer.ViewModels.Module
{
    public class FormDocumentViewModel : WizardBaseViewModel<FormDocumentModuleModel>
    {

        private bool _doesAgreeTerms;
        private bool _doesAgreeTerms1;

        public bool DoesAgreeTerms
        {
            get { return _doesAgreeTerms; }
            set
            {
                _doesAgreeTerms = value;
                OnPropertyChanged(nameof(DoesAgreeTerms));
            }
        }

        public bool DoesAgreeTerms1
        {
            get { return _doesAgreeTerms1; }
            set
            {
                _doesAgreeTerms1 = value;
                OnPropertyChanged(nameof(DoesAgreeTerms1));
                // Copies the value into DoesAgreeTerms, so both notifications fire. Setting
                // DoesAgreeTerms directly never changes DoesAgreeTerms1.
                DoesAgreeTerms = _doesAgreeTerms1;
            }
        }
    }
}
