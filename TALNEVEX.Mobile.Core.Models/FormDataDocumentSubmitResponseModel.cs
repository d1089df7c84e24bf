/*
 * Response to a form document submit, returning a case step id.
 */
using TALNEVEX.Mobile.Modules;

namespace TALNEVEX.Mobile.Core.Models
{
    public class FormDataDocumentSubmitResponseModel: BaseResponseModel
    {
        public long CaseStepId { set; get; }
    }
}
