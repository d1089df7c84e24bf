/*
 * Holds a journey's mobile configuration: its modules, grouping, help, error messages and case
 * property validations and rules. Localize walks each localizable part in turn and replaces
 * key-based texts with translations for the given language. The constructor creates every list and
 * the ErrorMessages dictionary, so Localize can iterate them without null checks as long as
 * callers do not assign null later.
 */
namespace TALNEVEX.Mobile.Modules
{
    using System;
    using System.Collections.Generic;

    using TALNEVEX.Mobile.Modules.Localization;

    public class MobileConfigDto : ILocalize
    {
        /// <summary>
        /// Initializes a new instance of the MobileConfigDto class.
        /// </summary>
        public MobileConfigDto()
        {
            // These collections start empty and not null, because Localize loops over Modules,
            // ErrorMessagesKeys, CasePropertyValidations and CasePropertyRules directly.
            this.Modules = new List<ModuleModel>();
            this.GroupConfig = new List<GroupModulesConfigurationModel>();
            this.DoNotRepeatModuleIdentifiers = new List<string>();
            this.ErrorMessagesKeys = new List<string>();
            this.ErrorMessages = new Dictionary<string, string>();
            this.CasePropertyValidations = new List<ModuleModelCasePropertyValidation>();
            this.CasePropertyRules = new List<ModuleModelCasePropertyRule>();
        }

        public IList<ModuleModel> Modules { get; set; }
        public IList<GroupModulesConfigurationModel> GroupConfig { get; set; }
        public HelpConfigModel HelpConfig { get; set; }
        public IList<string> DoNotRepeatModuleIdentifiers { get; set; }
        public IList<string> ErrorMessagesKeys { get; set; }
        public IDictionary<string, string> ErrorMessages { get; set; }
        public string JourneyName { get; set; }
        public string JourneyNameKey { get; set; }
        public IList<ModuleModelCasePropertyValidation> CasePropertyValidations { get; set; }
        public IList<ModuleModelCasePropertyRule> CasePropertyRules { get; set; }
        public string RequiredSymbol { get; set; }
        public string NextText { get; set; }
        public string SubmitText { get; set; }
        public FinishModuleModel SignUpFinishModule { get; set; }

        public void Localize(string language)
        {
            // HelpConfig is not created by the constructor, so it is skipped when it is unset.
            this.HelpConfig?.Localize(language);
            foreach (var module in this.Modules)
            {
                module.Localize(language);
            }

            // With no key, JourneyName keeps whatever value was assigned directly.
            if (!String.IsNullOrEmpty(this.JourneyNameKey))
            {
                this.JourneyName = LocalizeHelper.Translate(ResourceManagerType.Common, language, this.JourneyNameKey);
            }

            foreach (var messageKey in this.ErrorMessagesKeys)
            {
                // Each key becomes its own dictionary entry, and a repeated call overwrites it.
                // When neither the requested culture nor English has the key, the key itself is
                // stored so the message is never null.
                this.ErrorMessages[messageKey] = LocalizeHelper.Translate(ResourceManagerType.Common, language, messageKey) ?? messageKey;
            }

            foreach (var item in this.CasePropertyValidations)
            {
                item.Localize(language);
            }

            foreach (var item in this.CasePropertyRules)
            {
                item.Localize(language);
            }
        }
    }
}
