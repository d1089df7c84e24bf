/*
 * Keeps one WizardInfoModel per access code through ModelGet and ModelSave, stored under the key
 * "{accessCode}_WizardBusiness_WizardInfoModel". The model maps document types to stored file
 * names and statuses. Every method upper-cases the type before use, so callers may pass any
 * casing. Photo contents are read back with FileGetStream or FileGetArray, using the names the
 * model records.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Common.XamarinForms.Toolkit;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Models;
using TALNEVEX.Mobile.Core.Models;

namespace KnowYourCustomer.Businesses
{
    public class WizardBusiness : BaseBusiness
    {
        public async Task<Stream> InfoPhotoGet(string accessCode, string type, bool isVideo = false)
        {
            type = type?.ToUpper();

            var model = await ModelGet<WizardInfoModel>(InfoKey(accessCode));
            string fileName = model?.DocumentGet(type);
            // A missing model, an unknown type or an empty stored name all return null.
            if (String.IsNullOrEmpty(fileName))
            {
                return null;
            }

            if (isVideo)
            {
                // Videos are stored under the document's name with ConstantHelper.VideoExtension
                // appended, so a name "X" is read as "X.<extension>".
                fileName = $"{fileName}.{ConstantHelper.VideoExtension}";
            }

            return await FileGetStream(fileName);
        }

        public async Task<byte[]> InfoPhotoGetBytes(string accessCode, string type)
        {
            type = type?.ToUpper();

            var model = await ModelGet<WizardInfoModel>(InfoKey(accessCode));
            string fileName = model?.DocumentGet(type);
            if (String.IsNullOrEmpty(fileName))
            {
                return null;
            }

            return await FileGetArray(fileName);
        }

        /// <summary>
        /// Records the file name for a type in the model but writes no file contents. A missing
        /// model is created fresh.
        /// </summary>
        public async Task InfoPhotoSave(string accessCode, string type)
        {
            type = type?.ToUpper();

            WizardInfoModel model = await ModelGet<WizardInfoModel>(InfoKey(accessCode)) ?? new WizardInfoModel();

            string fileName = FileNameConcate(accessCode, type);
            model.DocumentSave(type, fileName);

            await ModelSave(InfoKey(accessCode), model);
        }

        public string FileNameConcate(string accessCode, string type)
        {
            // For example, access code "A1" and type "id" give "A1_WizardInfoModel.ID", which
            // ReplaceInvalidIoCharacters then processes.
            return $"{accessCode}_WizardInfoModel.{type?.ToUpper()}".ReplaceInvalidIoCharacters();
        }

        public async Task<BaseResponseModel> IdentityUploadAndVerify(string accessCode, string guid, byte[] bytes, string firstName, string lastName, DateTime birthDate)
        {
            DocumentIdentityUploadAndVerifyModel model = new DocumentIdentityUploadAndVerifyModel()
            {
                AccessCode = accessCode,
                FirstName = firstName,
                LastName = lastName,
                DateOfBirth = birthDate
            };

            // Builds the identity model from the given fields and posts it with the photo bytes
            // and guid. It uses the standard file timeout.
            return await FilePost<BaseResponseModel>(accessCode, "document", "identity-upload-and-verify", guid, bytes, model, WebApiHelper.TimeoutFile);
        }

        public async Task<string> InfoPhotoStatusGet(string accessCode, string type)
        {
            type = type?.ToUpper();

            var model = await ModelGet<WizardInfoModel>(InfoKey(accessCode));
            // Returns null when no model is stored or the type has no recorded status. The model
            // is checked for null, but DocumentStatuses is used directly.
            if (model != null && model.DocumentStatuses.ContainsKey(type))
            {
                return model.DocumentStatuses[type];
            }

            return null;
        }

        public async Task InfoPhotoStatusSave(string accessCode, string type, string status)
        {
            type = type?.ToUpper();

            WizardInfoModel model = await ModelGet<WizardInfoModel>(InfoKey(accessCode)) ?? new WizardInfoModel();

            // The indexer inserts a new status or overwrites an existing one.
            model.DocumentStatuses[type] = status;

            await ModelSave(InfoKey(accessCode), model);
        }

        private static string InfoKey(string accessCode)
        {
            return $"{accessCode}_WizardBusiness_WizardInfoModel";
        }

        /// <summary>
        /// Replaces the stored model with the given one but carries over the photos and collections
        /// already saved. A null model leaves storage untouched.
        /// </summary>
        public async Task InfoDataSave(WizardInfoModel model, string accessCode)
        {
            if (model == null)
            {
                return;
            }

            var oldModel = await ModelGet<WizardInfoModel>(InfoKey(accessCode));

            // The photo fields always come from the old model and become null when none is stored,
            // discarding whatever the new model held.
            model.SelfiePhoto = oldModel?.SelfiePhoto;
            model.IdPhoto = oldModel?.IdPhoto;
            model.AddressProofPhoto = oldModel?.AddressProofPhoto;

            // Old collections win only when they are non-empty. Otherwise the new model's own
            // Documents and DocumentStatuses are kept.
            if (oldModel?.Documents != null && oldModel.Documents.Count > 0)
            {
                model.Documents = oldModel.Documents;
            }

            if (oldModel?.DocumentStatuses != null && oldModel.DocumentStatuses.Count > 0)
            {
                model.DocumentStatuses = oldModel.DocumentStatuses;
            }

            await ModelSave(InfoKey(accessCode), model);
        }

        public void InfoDataDelete()
        {
            // Takes no access code and deletes the directory named by
            // ModuleHelper.CurrentAccessCodeAsPath.
            DirectoryDelete(ModuleHelper.CurrentAccessCodeAsPath);
        }

        public async Task<WizardInfoModel> InfoGet(string accessCode)
        {
            return await ModelGet<WizardInfoModel>(InfoKey(accessCode));
        }
    }
}
