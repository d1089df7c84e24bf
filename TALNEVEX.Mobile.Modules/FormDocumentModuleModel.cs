/*
 * Describes a document step: head texts, a FormDocumentModuleConfig with signing flag, terms,
 * button text and template container name, the documents to show, and special fields each tied to
 * an action. It has no Localize override. Documents and SpecialFields start as empty lists, and
 * Generate keeps them non-null.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TALNEVEX.Mobile.Modules
{
    public class FormDocumentModuleModel : ModuleModel
    {
        public FormDocumentModuleModel()
            : base(ModuleType.FormDocument)
        {
            Documents = new List<FormDocumentItem>();
            SpecialFields = new List<FormDocumentSpecialField>();
        }

        public IList<string> HeadTexts { get; set; }

        public FormDocumentModuleConfig Config { get; set; }

        public IList<FormDocumentItem> Documents { get; set; }

        public IList<FormDocumentSpecialField> SpecialFields { get; set; }

        /// <summary>
        /// Generate form document module model
        /// </summary>
        /// <param name="title">module title</param>
        /// <param name="specialFields">specical fields</param>
        /// <param name="config">config</param>
        /// <param name="id">module id, default to be module type name</param>
        /// <param name="isSkippable">is skippable</param>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1623:PropertySummaryDocumentationMustMatchAccessors", Justification = "No documentation needed")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1611:ElementParametersMustBeDocumented", Justification = "No documentation needed")]
        public static FormDocumentModuleModel Generate(string title, FormDocumentModuleConfig config, string id = null, bool isSkippable = false, IList<FormDocumentSpecialField> specialFields = null)
        {
            // With no id the identifier falls back to the enum name, so Generate("Docs", config)
            // gets ModuleIdentifier "FormDocument", and two modules made this way share that
            // identifier; Documents always starts empty and HeadTexts stays null.
            return new FormDocumentModuleModel
            {
                ModuleType = ModuleType.FormDocument,
                Config = config,
                Title = title,
                ModuleIdentifier = id ?? ModuleType.FormDocument.ToString(),
                IsSkipable = isSkippable,
                SpecialFields = specialFields ?? new List<FormDocumentSpecialField>(),
                Documents = new List<FormDocumentItem>()
            };
        }
    }
}
