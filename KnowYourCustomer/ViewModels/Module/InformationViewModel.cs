/*
 * Binds the wizard base to InformationModuleModel and adds nothing of its own.
 */
using KnowYourCustomer.ViewModels.Wizard;
using TALNEVEX.Mobile.Modules;
using System.Runtime.CompilerServices;

namespace KnowYourCustomer.ViewModels.Module
{
    public class InformationViewModel : WizardBaseViewModel<InformationModuleModel>
    {
    }
}
