/*
 * Describes a document upload step: its texts, upload Config, accepted document types and
 * candidate supporting document sets. Localize swaps each text for its translation from the
 * Document resources wherever the matching key is set. ProcessCaseProperties picks which
 * supporting document set applies to the current case. Both first call the base ModuleModel
 * version, so the steps here run after it.
 */
using System.Collections.Generic;
using System.Linq;
using TALNEVEX.Mobile.Modules.Localization;

namespace TALNEVEX.Mobile.Modules
{
    public class DocumentUploadModuleModel : ModuleModel
    {
        public DocumentUploadModuleModel()
            : base(ModuleType.DocumentUpload)
        {
        }

        public string Text { get; set; }

        public string DescriptiveTextHtml { get; set; }

        public string ExplanationImagePath { get; set; }

        public string AdditionalHelpHtml { get; set; }

        public DocumentUploadModuleConfig Config { get; set; }

        public IList<string> AcceptableDocumentTypes { get; set; }

        // Localization
        public string TextKey { get; set; }
        public string DescriptiveTextHtmlKey { get; set; }
        public string ExplanationImagePathKey { get; set; }
        public string AdditionalHelpHtmlKey { get; set; }
        public IList<string> AcceptableDocumentTypeKeys { get; set; }

        public DocumentUploadModuleSupportingDocuments SupportingDocuments { get; set; }

        /// <summary>
        /// Candidates are checked in order by ProcessCaseProperties, and the first whose IsMatch
        /// accepts the case properties becomes SupportingDocuments.
        /// </summary>
        public IList<DocumentUploadModuleSupportingDocuments> SupportingDocumentsList { get; set; }

        /// <summary>
        /// Fills the required texts and Config but leaves every key property and both document type
        /// lists null, so the key checks in Localize here change nothing until keys are set
        /// afterwards.
        /// </summary>
        public static DocumentUploadModuleModel Generate(string id, string title, string descriptiveHtml, DocumentUploadModuleConfig config, bool isSkippable = false, string explanationImagePath = null, string additionalHelpHtml = null, string text = null)
        {
            return new DocumentUploadModuleModel()
            {
                ModuleType = ModuleType.DocumentUpload,
                ModuleIdentifier = id,
                Title = title,
                DescriptiveTextHtml = descriptiveHtml,
                Config = config,
                IsSkipable = isSkippable,

                // optional
                ExplanationImagePath = explanationImagePath,
                AdditionalHelpHtml = additionalHelpHtml,
                Text = text
            };
        }

        public override void Localize(string language)
        {
            base.Localize(language);

            // text
            if (!string.IsNullOrEmpty(TextKey))
            {
                // The key gates the assignment, not the translation result: once TextKey is set,
                // whatever Translate returns replaces Text.
                Text = LocalizeHelper.Translate(ResourceManagerType.Document, language, TextKey);
            }

            // description
            if (!string.IsNullOrEmpty(DescriptiveTextHtmlKey))
            {
                DescriptiveTextHtml = LocalizeHelper.Translate(ResourceManagerType.Document, language, DescriptiveTextHtmlKey);
            }

            // explanation image
            if (!string.IsNullOrEmpty(ExplanationImagePathKey))
            {
                ExplanationImagePath = LocalizeHelper.Translate(ResourceManagerType.Document, language, ExplanationImagePathKey);
            }

            // additional help html
            if (!string.IsNullOrEmpty(AdditionalHelpHtmlKey))
            {
                AdditionalHelpHtml = LocalizeHelper.Translate(ResourceManagerType.Document, language, AdditionalHelpHtmlKey);
            }

            // acceptable document types
            if (AcceptableDocumentTypeKeys?.Count > 0)
            {
                // A null or empty key list leaves AcceptableDocumentTypes as it was; otherwise a
                // new list of the same length and order replaces it, e.g. two keys give two
                // translated entries.
                AcceptableDocumentTypes = AcceptableDocumentTypeKeys.Select(x => LocalizeHelper.Translate(ResourceManagerType.Document, language, x)).ToList();
            }
        }

        public override void ProcessCaseProperties(IDictionary<string, string> caseProperties)
        {
            base.ProcessCaseProperties(caseProperties);

            // With a null or empty list, SupportingDocuments keeps its current value; if no
            // candidate matches, FirstOrDefault returns null and SupportingDocuments is cleared.
            if (SupportingDocumentsList?.Count > 0)
            {
                SupportingDocuments = SupportingDocumentsList.FirstOrDefault(x => x.IsMatch(caseProperties));
            }
        }
    }
}
