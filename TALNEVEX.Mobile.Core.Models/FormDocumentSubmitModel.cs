/*
 * Request and response for submitting form documents for a step. The request carries the
 * documents, a sign flag, special fields, field lists keyed by string and a templates container
 * name. The response returns a case step id.
 */
using TALNEVEX.Mobile.Modules;
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Core.Models
{
    public class FormDocumentSubmitModel : BaseModel
    {
        /// <summary>
        /// All three collections start empty rather than null.
        /// </summary>
        public FormDocumentSubmitModel()
        {
            SpecialFields = new List<FormDocumentSpecialField>();

            DocumentFieldsDic = new Dictionary<string, IList<FormDataFieldModel>>();

            Documents = new List<FormDocumentItem>();
        }

        public IList<FormDocumentItem> Documents { set; get; }

        public bool NeedSign { set; get; }

        public IList<FormDocumentSpecialField> SpecialFields { set; get; }

        public IDictionary<string, IList<FormDataFieldModel>> DocumentFieldsDic { set; get; }

        public string StepName { set; get; }

        public long StepId { set; get; }

        public string TemplatesContainerName { get; set; }
    }

    public class FormDocumentSubmitResponseModel : BaseResponseModel
    {
        public long CaseStepId { set; get; }
    }
}
