/*
 * Wizard view model for StatusModuleModel. Its plain Description hides the inherited bindable one
 * and raises no change notification.
 */
using KnowYourCustomer.ViewModels.Wizard;
using TALNEVEX.Mobile.Modules;
using System.Runtime.CompilerServices;

namespace KnowYourCustomer.ViewModels.Module
{
    public class StatusViewModel : WizardBaseViewModel<StatusModuleModel>
    {
        public string Description
        {
            get;
            set;
        }
    }
}
