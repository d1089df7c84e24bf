/*
 * Response describing a form document. It holds fields, header and body texts, help entries, the
 * field identifiers to save, an opt-out field name and current values keyed by string.
 */
using TALNEVEX.Mobile.Modules;
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Core.Models
{
    public class FormDataDocumentGetDataResponseModel : BaseResponseModel
    {
        /// <summary>
        /// Every collection starts empty rather than null, so consumers can iterate or add without
        /// null checks unless a caller replaces one with null.
        /// </summary>
        public FormDataDocumentGetDataResponseModel()
        {
            Fields = new List<FormDataFieldModel>();

            FieldHelpModels = new List<FormDataDocumentConfigHelpModel>();

            HeadTexts = new List<string>();

            BodyTexts = new List<string>();

            SaveFieldIdentifiers = new List<string>();

            FieldVals = new Dictionary<string, string>();
        }

        public IList<FormDataFieldModel> Fields { set; get; }

        public IList<string> HeadTexts { get; set; }

        public IList<string> BodyTexts { set; get; }

        public IList<string> SaveFieldIdentifiers { get; set; }

        public string DocumentIdentifier { set; get; }

        public bool NeedSign { set; get; }

        public string OptOutField { set; get; }

        public IList<FormDataDocumentConfigHelpModel> FieldHelpModels { get; set; }

        public IDictionary<string, string> FieldVals { set; get; }
    }
}
