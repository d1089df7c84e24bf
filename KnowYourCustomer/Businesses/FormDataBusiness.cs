/*
 * Form-data calls, each posting the caller's model through JsonPost under the "formdata" segment
 * with action "submit", "get-data" or "validate-field". Each call uses the model's own access code
 * and the same flag values, and returns the typed response.
 */
using System;
using System.Threading.Tasks;
using TALNEVEX.Mobile.Core.Models;

namespace KnowYourCustomer.Businesses
{
    public class FormDataBusiness: BaseBusiness
    {
        public async Task<FormDataSubmitResponseModel> Submit(FormDataSubmitModel model)
        {
            return await JsonPost<FormDataSubmitResponseModel>(model.AccessCode, "formdata", "submit", model, false, null, false);
        }

        public async Task<FormDataGetDataResponseModel> GetData(FormDataGetDataModel model)
        {
            return await JsonPost<FormDataGetDataResponseModel>(model.AccessCode, "formdata", "get-data", model, false, null, false);
        }

        public async Task<FormDataValidateFieldResponseModel> ValidateField(FormDataValidateFieldModel model)
        {
            return await JsonPost<FormDataValidateFieldResponseModel>(model.AccessCode, "formdata", "validate-field", model, false, null, false);
        }
    }
}
