/*
 * Describes a form step made of fields, optionally tied to a group through GroupIdentifier and
 * carrying property/value pairs in HidePropertyWithValues. Localize runs the base ModuleModel
 * version, then, only for ungrouped modules, renames each field from the FormData resources using
 * the field's Identifier as the key.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TALNEVEX.Mobile.Modules.Localization;

namespace TALNEVEX.Mobile.Modules
{
    public class FormDataModuleModel : ModuleModel
    {
        public FormDataModuleModel()
            : base(ModuleType.FormData)
        {
            Fields = new List<FormDataFieldModel>();
        }

        public string GroupIdentifier { get; set; }

        public bool IsReadonly { get; set; }

        public IList<FormDataFieldModel> Fields { get; set; }

        /// <summary>
        /// A list of pairs rather than a dictionary, so the same property name may appear with
        /// several values.
        /// </summary>
        public List<KeyValuePair<string, string>> HidePropertyWithValues { get; set; }

        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1623:PropertySummaryDocumentationMustMatchAccessors", Justification = "No documentation needed")]
        public static FormDataModuleModel Generate(string id, string title, IList<FormDataFieldModel> fields = null, string groupIdentifier = null, List<KeyValuePair<string, string>> hidePropertyWithValues = null)
        {
            // Null fields or hide pairs become empty lists, so Localize can loop over Fields.
            return new FormDataModuleModel()
            {
                ModuleType = ModuleType.FormData,
                ModuleIdentifier = id,
                Title = title,
                Fields = fields ?? new List<FormDataFieldModel>(),
                GroupIdentifier = groupIdentifier,
                HidePropertyWithValues = hidePropertyWithValues ?? new List<KeyValuePair<string, string>>()
            };
        }

        public override void Localize(string language)
        {
            base.Localize(language);

            // only change field name when group identifier is not set
            if (string.IsNullOrEmpty(GroupIdentifier))
            {
                foreach (var field in Fields)
                {
                    var fieldName = LocalizeHelper.Translate(ResourceManagerType.FormData, language, field.Identifier);
                    // An empty or null translation keeps the existing Name; any other result
                    // replaces it.
                    if (!string.IsNullOrEmpty(fieldName))
                    {
                        field.Name = fieldName;
                    }
                }
            }
        }
    }
}
