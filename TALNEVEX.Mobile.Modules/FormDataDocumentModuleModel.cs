/*
 * Describes a step built from form fields and a document named by DocumentIdentifier, with head
 * and body texts, the identifiers of fields to save, an opt-out field and a signing flag.
 * FieldHelpModels pair a field identifier and trigger value with a HelpConfigModel. Unlike
 * FormDataModuleModel it has no Localize override, so only the base ModuleModel version runs for
 * it.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TALNEVEX.Mobile.Modules
{
    public class FormDataDocumentModuleModel : ModuleModel
    {
        public FormDataDocumentModuleModel()
            : base(ModuleType.FormDataDocument)
        {
            Fields = new List<FormDataFieldModel>();
            FieldHelpModels = new List<FormDataDocumentConfigHelpModel>();
        }

        public IList<FormDataFieldModel> Fields { get; set; }

        /// <summary>
        /// HeadTexts, BodyTexts and SaveFieldIdentifiers start null; only Fields and
        /// FieldHelpModels get empty lists in the constructor.
        /// </summary>
        public IList<string> HeadTexts { get; set; }

        public IList<string> BodyTexts { get; set; }

        public IList<string> SaveFieldIdentifiers { get; set; }

        public string DocumentIdentifier { get; set; }

        public bool NeedSign { get; set; }

        public string OptOutField { get; set; }

        public IList<FormDataDocumentConfigHelpModel> FieldHelpModels { get; set; }

        /// <summary>
        /// needSign defaults to true here, while an instance made with the constructor alone has
        /// NeedSign false.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1620:PublicMethodParameterValuesMustBeDocumented", Justification = "No documentation needed")]
        public static FormDataDocumentModuleModel Generate(
            string id,
            string title,
            string docIdentifier,
            bool needSign = true,
            IList<string> headTexts = null,
            IList<string> bodyTexts = null,
            string optOut = null,
            IList<string> saveFieldIdentifiers = null,
            IList<FormDataFieldModel> fields = null,
            IList < FormDataDocumentConfigHelpModel > fieldHelpModels = null)
        {
            return new FormDataDocumentModuleModel()
            {
                ModuleType = ModuleType.FormDataDocument,
                ModuleIdentifier = id,
                Title = title,
                NeedSign = needSign,
                DocumentIdentifier = docIdentifier,
                HeadTexts = headTexts,
                BodyTexts = bodyTexts,
                OptOutField = optOut,
                SaveFieldIdentifiers = saveFieldIdentifiers,
                Fields = fields,
                FieldHelpModels = fieldHelpModels
            };
        }
    }
}
