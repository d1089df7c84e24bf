/*
 * Describes one form field: its type, identifier, display name, value, visibility and validation
 * flags, option list and extra labels. ValueList starts empty, and Generate replaces a null list
 * with an empty one, so callers can enumerate options without a null check.
 * FormDataModuleModel.Localize uses Identifier as the translation key for Name.
 */
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Modules
{
    public class FormDataFieldModel
    {

        public FormDataFieldModel()
        {
            ValueList = new List<FormDataFieldOptionModel>();
        }

        public FormDataFieldType FieldType { get; set; }

        public string Identifier { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public bool IsHidden { get; set; }

        /// <summary>
        /// Generate defaults this to true, whereas a field made with the constructor alone starts
        /// not mandatory.
        /// </summary>
        public bool IsMandatory { get; set; }

        public bool IsReadonly { get; set; }

        public IList<FormDataFieldOptionModel> ValueList { get; set; }

        public string Tag { get; set; }

        public string FieldValidator { get; set; }

        public bool IsIdentity { get; set; }

        /// <summary>
        /// Provides a way to show quick update button next to field specified, and attemp to update to local profile
        /// </summary>
        public PropertyFieldActionType? FieldActionType { get; set; }

        public string LabelShort { get; set; }

        public string LabelSub { get; set; }

        public FieldTypeSub FieldTypeSub { get; set; }

        public string TabTitleSub { get; set; }

        /// <summary>
        /// Provide error message for a mandatory field
        /// </summary>
        public string ErrorMessageMandatory { get; set; }

        /// <summary>
        /// Sets only the core properties; labels, validator, FieldActionType, FieldTypeSub and the
        /// error message keep their defaults, e.g. Generate("a", "Name", null) yields a mandatory,
        /// visible, editable Text field.
        /// </summary>
        public static FormDataFieldModel Generate(string id, string name, string value, FormDataFieldType type = FormDataFieldType.Text, bool isHidden = false, bool isMandatory = true, bool isReadOnly = false, IList<FormDataFieldOptionModel> valueList = null, string tag = null)
        {
            return new FormDataFieldModel
            {
                Identifier = id,
                Name = name,
                Value = value,
                FieldType = type,
                IsHidden = isHidden,
                IsMandatory = isMandatory,
                IsReadonly = isReadOnly,
                ValueList = valueList ?? new List<FormDataFieldOptionModel>(),
                Tag = tag
            };
        }
    }
}
