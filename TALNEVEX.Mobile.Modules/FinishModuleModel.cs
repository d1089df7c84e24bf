/*
 * Describes the finish step: terms and conditions text, thank-you and progressing texts, document
 * settings, a popup title, a timeout and a default email. Terms texts are a list of groups, each
 * group a list of text pieces that may carry a link Uri. Localize runs the base ModuleModel
 * version first, then replaces each text whose key is set with its translation from the Common
 * resources. Generate and GenerateDefaultTermsAndConditionsTexts build instances with literal text
 * and no keys.
 */
using System.Collections.Generic;
using System.Linq;
using TALNEVEX.Mobile.Modules.Localization;

namespace TALNEVEX.Mobile.Modules
{
    public class FinishModuleModel : ModuleModel
    {
        public FinishModuleModel()
            : base(ModuleType.Finish)
        {
            // Starting empty lets Localize iterate the terms on instances built with the
            // constructor alone.
            TermAndCondtionTexts = new List<IList<FinishModuleTextModel>>();
        }

        public IList<IList<FinishModuleTextModel>> TermAndCondtionTexts { get; set; }

        public FinishModuleThankYouModel ThankYou { get; set; }

        /// <summary>
        /// Same shape as ThankYou and localized the same way.
        /// </summary>
        public FinishModuleThankYouModel Progressing { get; set; }

        public string UploadText { get; set; }

        public FinishModuleDocumentConfigModel DocumentConfig { get; set; }

        public bool IgnoreTermAndCondtion { get; set; }

        public string PopupTermAndCondtionTitle { get; set; }

        public string PopupTermAndCondtionTitleKey { get; set; }

        public int TimeoutSeconds { get; set; }

        /// <summary>
        /// Pre-set default email into input
        /// </summary>
        public string DefaultUserEmail { get; set; }

        /// <summary>
        /// A null terms argument becomes an empty list, keeping TermAndCondtionTexts non-null for
        /// Localize; ThankYou is stored as given and may stay null.
        /// </summary>
        public static FinishModuleModel Generate(string id, string title, IList<IList<FinishModuleTextModel>> termAndCondtionTexts = null, FinishModuleThankYouModel thankYou = null)
        {
            return new FinishModuleModel
            {
                ModuleType = ModuleType.Finish,
                ModuleIdentifier = id,
                Title = title,
                TermAndCondtionTexts = termAndCondtionTexts ?? new List<IList<FinishModuleTextModel>>(),
                ThankYou = thankYou
            };
        }

        /// <summary>
        /// Builds seven groups holding nine pieces, two of them with a link Uri; the sixth group
        /// holds a single empty piece. No piece has a TextKey, so Localize leaves all of them
        /// unchanged.
        /// </summary>
        public static IList<IList<FinishModuleTextModel>> GenerateDefaultTermsAndConditionsTexts()
        {
            return new List<IList<FinishModuleTextModel>>
            {
                new List<FinishModuleTextModel>
                {
                    FinishModuleTextModel.Generate("In uploading this personal data")
                },
                new List<FinishModuleTextModel>
                {
                    FinishModuleTextModel.Generate("I hereby agree to the"),
                    FinishModuleTextModel.Generate(" Terms & Conditions ", "https://www.verifyportal.example/terms-conditions/")
                },
                new List<FinishModuleTextModel>
                {
                    FinishModuleTextModel.Generate("and confirm that I have read")
                },
                new List<FinishModuleTextModel>
                {
                    FinishModuleTextModel.Generate("and I accept the"),
                    FinishModuleTextModel.Generate(" Privacy Statement ", "https://www.verifyportal.example/privacy-statement/")
                },
                new List<FinishModuleTextModel>
                {
                    FinishModuleTextModel.Generate("in respect of the use of my personal data by TALNEVEX Clients of this service.")
                },
                new List<FinishModuleTextModel>
                {
                    FinishModuleTextModel.Generate("")
                },
                new List<FinishModuleTextModel>
                {
                    FinishModuleTextModel.Generate("This service is operated by Verify Portal Limited on behalf of our clients who are generally required by law to request confirmation of your identity in order to provide services to you. Please refer to the Privacy Statement of the entity to whom your personal data is being submitted for details of how your personal data shall be processed.")
                }
            };
        }

        public override void Localize(string language)
        {
            base.Localize(language);

            // term and conditions texts
            foreach (var text in TermAndCondtionTexts.SelectMany(y => y))
            {
                // SelectMany flattens the groups into one sequence, so with the default texts the
                // loop visits nine pieces; pieces without a key keep their literal Text.
                if (!string.IsNullOrEmpty(text.TextKey))
                {
                    text.Text = LocalizeHelper.Translate(ResourceManagerType.Common, language, text.TextKey);
                }
            }

            // thank you
            if (ThankYou?.Texts.Count > 0)
            {
                // Reached only when ThankYou exists and has at least one text, because a null
                // ThankYou makes the lifted Count comparison false.
                foreach (var text in ThankYou.Texts)
                {
                    if (!string.IsNullOrEmpty(text.TextKey))
                    {
                        text.Text = LocalizeHelper.Translate(ResourceManagerType.Common, language, text.TextKey);
                    }
                }
            }

            // progressing
            if (Progressing?.Texts.Count > 0)
            {
                // Repeats the ThankYou handling for Progressing, using the same Common resources.
                foreach (var text in Progressing.Texts)
                {
                    if (!string.IsNullOrEmpty(text.TextKey))
                    {
                        text.Text = LocalizeHelper.Translate(ResourceManagerType.Common, language, text.TextKey);
                    }
                }
            }

            // document config
            if (!string.IsNullOrEmpty(DocumentConfig?.TextKey))
            {
                // Reached only when DocumentConfig is non-null with a non-empty TextKey, since a
                // null DocumentConfig yields a null key.
                DocumentConfig.Text = LocalizeHelper.Translate(ResourceManagerType.Common, language, DocumentConfig.TextKey);
            }

            // term and conditon popup title
            if (!string.IsNullOrEmpty(PopupTermAndCondtionTitleKey))
            {
                // The popup title follows the same key-gated rule and resource set.
                PopupTermAndCondtionTitle = LocalizeHelper.Translate(ResourceManagerType.Common, language, PopupTermAndCondtionTitleKey);
            }
        }
    }
}
