/*
 * Describes the location tagging step through four texts, each with a matching key. Localize runs
 * the base ModuleModel version first, then, for each key that is set, replaces the paired text
 * with whatever the GeolocationTagging resources return. Texts whose key is null or empty keep
 * their current value.
 */
using System.Diagnostics.CodeAnalysis;
using TALNEVEX.Mobile.Modules.Localization;

namespace TALNEVEX.Mobile.Modules
{
    public class GeolocationTaggingModuleModel : ModuleModel
    {
        public GeolocationTaggingModuleModel()
            : base(ModuleType.GeolocationTagging)
        {
        }

        #region text
        /// <summary>
        /// Texts come in pairs, a property and its Key partner, so adding a text here means adding
        /// the key property and a matching block in Localize.
        /// </summary>
        public string TextWelcome { get; set; }

        public string TextWelcomeKey { get; set; }

        public string TextTip { get; set; }

        public string TextTipKey { get; set; }

        public string LocatingTextTitle { get; set; }

        public string LocatingTextTitleKey { get; set; }

        public string LocatingTextTip { get; set; }

        public string LocatingTextTipKey { get; set; }
        #endregion

        /// <summary>
        /// Override the localize to success localized his texts
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1615:ElementReturnValueMustBeDocumented", Justification = "No documentation needed")]
        public override void Localize(string language)
        {
            base.Localize(language);

            // welcome
            if (!string.IsNullOrEmpty(TextWelcomeKey))
            {
                // The key alone decides; an empty translation still overwrites TextWelcome.
                TextWelcome = LocalizeHelper.Translate(ResourceManagerType.GeolocationTagging, language, TextWelcomeKey);
            }

            // tip
            if (!string.IsNullOrEmpty(TextTipKey))
            {
                TextTip = LocalizeHelper.Translate(ResourceManagerType.GeolocationTagging, language, TextTipKey);
            }

            // ios locating text title
            if (!string.IsNullOrEmpty(LocatingTextTitleKey))
            {
                // The locating title and tip follow the same rule.
                LocatingTextTitle = LocalizeHelper.Translate(ResourceManagerType.GeolocationTagging, language, LocatingTextTitleKey);
            }

            // ios locating text tip
            if (!string.IsNullOrEmpty(LocatingTextTipKey))
            {
                LocatingTextTip = LocalizeHelper.Translate(ResourceManagerType.GeolocationTagging, language, LocatingTextTipKey);
            }
        }
    }
}
