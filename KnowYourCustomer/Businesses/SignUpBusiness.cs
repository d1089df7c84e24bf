/*
 * Sign-up calls over JsonPost under the "signup" segment. GetJourney fetches the journey as a
 * string and deserializes it with embedded type names resolved by ModuleTypesBinder, returning
 * null on an empty reply.
 */
using System;
using System.Threading.Tasks;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Helpers;
using TALNEVEX.Mobile.Core.Models;
using Newtonsoft.Json;

namespace KnowYourCustomer.Businesses
{
    public class SignUpBusiness : BaseBusiness
    {
        public async Task<IdentityLoginResponseModel> GetJourney(string accessCode)
        {
            // The request body is a bare BaseModel carrying only the translation language from
            // TranslateExtension.
            var result = await JsonPost<string>(accessCode, "signup", "get-journey", new BaseModel()
            {
                Language = TranslateExtension.GetTranlationLanguage()
            }, true, null, false);

            if (!String.IsNullOrEmpty(result))
            {
                return JsonConvert.DeserializeObject<IdentityLoginResponseModel>(result,
                    new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.All, SerializationBinder = new ModuleTypesBinder() });
            }

            return null;
        }

        public async Task<FormDataGetDataResponseModel> GetData(FormDataGetDataModel model)
        {
            // Unlike the three calls below, GetData keeps the access code the caller put on the
            // model.
            return await JsonPost<FormDataGetDataResponseModel>(model.AccessCode, "signup", "get-data", model, false, null, false);
        }

        public async Task<SignUpSubmitResponseModel> Submit(SignUpSubmitModel model)
        {
            // The caller's access code is overwritten with ModuleHelper.CurrentAccessCode, so
            // Submit, Query and GenerateAccessCode always act for the current session.
            model.AccessCode = ModuleHelper.CurrentAccessCode;
            return await JsonPost<SignUpSubmitResponseModel>(model.AccessCode, "signup", "submit", model, false, null, false);
        }

        public async Task<SignUpQueryResponseModel> Query(SignUpQueryModel model)
        {
            model.AccessCode = ModuleHelper.CurrentAccessCode;
            return await JsonPost<SignUpQueryResponseModel>(model.AccessCode, "signup", "query", model, false, null, false);
        }

        public async Task<GenerateAccessCodeResponseModel> GenerateAccessCode(GenerateAccessCodeModel model)
        {
            model.AccessCode = ModuleHelper.CurrentAccessCode;
            return await JsonPost<GenerateAccessCodeResponseModel>(model.AccessCode, "signup", "generate-access-code", model, false, null, false);
        }
    }
}
