/*
 * Identity calls built on JsonPost: login initialisation, login, additional-logo lookup and two
 * status updates. Login and its initialisation return module data from the server.
 */
using System.Threading.Tasks;
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Helpers;
using Newtonsoft.Json;

namespace KnowYourCustomer.Businesses
{
    public class IdentityBusiness : BaseBusiness
    {
        public async Task<LoginModuleModel> LoginInit(string customerIdentifier, string accessCode)
        {
            // The first argument is the access code with "login-init" appended, and the body is
            // the bare customer identifier string. FindAdditionalLogo builds its first argument
            // the same way.
            return await JsonPost<LoginModuleModel>(accessCode + "login-init",
                "identity",
                "login-init",
                customerIdentifier, true, null, false);
        }

        public async Task<IdentityLoginResponseModel> Login(IdentityLoginModel model)
        {
            // The raw access code is kept for the request's first argument, while the model body
            // carries the cleaned form. The formatted date of birth is passed as an extra
            // argument.
            string accessCode = model.AccessCode;
            model.AccessCode = ModuleHelper.TryCleanAccessCode(accessCode);

            var result = await JsonPost<string>(accessCode, "identitycommon", "login", model, true, model.DateOfBirth.FormatDate(), false);

            if (!string.IsNullOrEmpty(result))
            {
                // The reply is a JSON string read with TypeNameHandling.All. Embedded type names
                // are resolved through ModuleTypesBinder, so the response can hold derived module
                // types. An empty reply returns null.
                return JsonConvert.DeserializeObject<IdentityLoginResponseModel>(result,
                    new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.All, SerializationBinder = new ModuleTypesBinder() });
            }

            return null;
        }

        public async Task<string> FindAdditionalLogo(string addtionalLogoHint, string accessCode)
        {
            return await JsonPost<string>(accessCode + "login-init",
                "identity",
                "find-additional-logo",
                addtionalLogoHint, false, null, false);
        }

        public async Task<BaseResponseModel> UpdateStatus(IdentityUpdateStatusModel model)
        {
            return await JsonPost<BaseResponseModel>(model.AccessCode, "identitycommon", "update-status", model, true, null, false);
        }

        public async Task<BaseResponseModel> UpdateDeviceAddress(IdentityUpdateDeviceAddressModel model)
        {
            return await JsonPost<BaseResponseModel>(model.AccessCode, "identitycommon", "update-device-address", model, true, null, false);
        }
    }
}
