using KnowYourCustomer.Helpers;
using KnowYourCustomer.Models;
using TALNEVEX.Mobile.Modules;

namespace KnowYourCustomer.ViewModels.Wizard
{
    /// <summary>
    /// Gives each wizard step an access code and a typed module model, and feeds that model into
    /// the base class's cache file naming.
    /// </summary>
    public class WizardBaseViewModel<T> : BaseViewModel
    {
        public string AccessCode { get; set; }
        public T ModuleModel { get; set; }

        /// <summary>
        /// Yields null when ModuleModel is unset or T is not a ModuleModel, leaving the cache name
        /// without an identifier.
        /// </summary>
        public override ModuleModel GetModuleModel()
        {
            return ModuleModel as ModuleModel;
        }
    }
}
