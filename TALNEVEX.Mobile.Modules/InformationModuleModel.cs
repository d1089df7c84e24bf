/*
 * Describes an information step with HTML content, a list of DisplayModules names and a
 * before-you-begin text. Localize runs the base ModuleModel version, then translates only that
 * text from the Information resources when its key is set; Html and DisplayModules are left
 * untouched.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TALNEVEX.Mobile.Modules.Localization;

namespace TALNEVEX.Mobile.Modules
{
    public class InformationModuleModel : ModuleModel
    {
        public InformationModuleModel()
            : base(ModuleType.Information)
        {
        }

        public string Html { get; set; }

        public IList<string> DisplayModules { get; set; }

        public string TextBeforeYouBeginRequired { get; set; }

        public string TextBeforeYouBeginRequiredKey { get; set; }

        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1615:ElementReturnValueMustBeDocumented", Justification = "No documentation needed")]
        public override void Localize(string language)
        {
            base.Localize(language);

            // text
            if (!string.IsNullOrEmpty(TextBeforeYouBeginRequiredKey))
            {
                TextBeforeYouBeginRequired = LocalizeHelper.Translate(ResourceManagerType.Information, language, TextBeforeYouBeginRequiredKey);
            }
        }
    }
}
