/*
 * Two form-data-document calls that forward the model to JsonPost under "formdatadocument" with
 * action "submit" or "get-data". Both use the model's access code and identical flags.
 */
using System;
using System.Threading.Tasks;
using TALNEVEX.Mobile.Core.Models;

namespace KnowYourCustomer.Businesses
{
    public class FormDataDocumentBusiness : BaseBusiness
    {
        public async Task<FormDataDocumentSubmitResponseModel> Submit(FormDataDocumentSubmitModel model)
        {
            return await JsonPost<FormDataDocumentSubmitResponseModel>(model.AccessCode, "formdatadocument", "submit", model, false, null, false);
        }

        public async Task<FormDataDocumentGetDataResponseModel> GetData(FormDataDocumentGetDataModel model)
        {
            return await JsonPost<FormDataDocumentGetDataResponseModel>(model.AccessCode, "formdatadocument", "get-data", model, false, null, false);
        }
    }
}
