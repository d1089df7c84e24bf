/*
 * Shared shape for case property validations and rules: source and target property names, action
 * details and an error message. Localize replaces ErrorMessage with the Common translation of
 * ErrorMessageKey and leaves it untouched when no key is set.
 */
namespace TALNEVEX.Mobile.Modules
{
    using System.Collections.Generic;

    using TALNEVEX.Mobile.Modules.Localization;

    public abstract class ModuleModelCasePropertyBase : ILocalize
    {
        public const string StrongSpliter = "||||";

        public IList<string> Sources { get; set; }
        public IList<string> Targets { get; set; }

        public IDictionary<string, string> ActionDetails { get; set; }

        public string ErrorMessage { get; set; }
        public string ErrorMessageKey { get; set; }

        public void Localize(string language)
        {
            if (!string.IsNullOrEmpty(this.ErrorMessageKey))
            {
                this.ErrorMessage = LocalizeHelper.Translate(ResourceManagerType.Common, language, this.ErrorMessageKey);
            }
        }
    }
}
