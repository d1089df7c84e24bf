/*
 * Wizard view model over the generic ModuleModel with one agreement flag, whose setter raises
 * PropertyChanged on every assignment, equal values included.
 */
using TALNEVEX.Mobile.Modules;

namespace KnowYourCustomer.ViewModels.Wizard
{
    public class UploadViewModel : WizardBaseViewModel<ModuleModel>
    {
        private bool _doesAgreeTerms;
        public bool DoesAgreeTerms
        {
            get { return _doesAgreeTerms; }
            set
            {
                _doesAgreeTerms = value;
                OnPropertyChanged(nameof(DoesAgreeTerms));
            }
        }
    }

}
