/*
 * Preview uses JsonPostReturnFile and returns the response as raw bytes rather than a parsed
 * model. Submit uses JsonPost with the same flag values as DocumentBusiness.Finish.
 */
using System;
using System.Threading.Tasks;
using TALNEVEX.Mobile.Core.Models;

namespace KnowYourCustomer.Businesses
{
    public class FormDocumentBusiness: BaseBusiness
    {
        public async Task<byte[]> Preview(FormDocumentPreviewModel model)
        {
            return await JsonPostReturnFile(model.AccessCode, "formdocument", "preview", model);
        }

        public async Task<FormDocumentSubmitResponseModel> Submit(FormDocumentSubmitModel model)
        {
            return await JsonPost<FormDocumentSubmitResponseModel>(model.AccessCode, "formdocument", "submit", model, true, null, true);
        }
    }
}
