/*
 * Binds the wizard base to FormDataModuleModel and adds no members of its own.
 */
using KnowYourCustomer.ViewModels.Wizard;
using TALNEVEX.Mobile.Modules;
using System.Runtime.CompilerServices;

namespace KnowYourCustomer.ViewModels.Module
{
    public class FormDataViewModel : WizardBaseViewModel<FormDataModuleModel>
    {
  
    }
}
