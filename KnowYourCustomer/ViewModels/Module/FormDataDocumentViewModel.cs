/*
 * Wizard view model for FormDataDocumentModuleModel that adds a list of special fields; replacing
 * the list raises no change notification.
 */
using KnowYourCustomer.ViewModels.Wizard;
using TALNEVEX.Mobile.Modules;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace KnowYourCustomer.ViewModels.Module
{
    public class FormDataDocumentViewModel : WizardBaseViewModel<FormDataDocumentModuleModel>
    {
        public IList<FormDocumentSpecialField> SpecialFields
        {
            get; set;
        }
    }
}
