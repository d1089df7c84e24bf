/*
 * Builds preconfigured document-upload steps for proof of address, photo ID and selfie. The
 * text-based public builders take an optional title and description, and fall back to HTML text
 * from the DocumentUploadModuleDescriptions resources. The main and additional address and
 * identity variants share private builders. Those builders differ only in the module identifier
 * and the resource text, plus immediate verification for photo ID. The public main variants then
 * attach accepted document names. The Key* builders pass a null title and description and set
 * resource key names for the title and the accepted documents instead.
 */
using System.Collections.Generic;
using TALNEVEX.Mobile.Modules.Properties;

namespace TALNEVEX.Mobile.Modules.Helpers
{
    public static class DocumentUploadModuleHelper
    {
        /// <summary>
        /// The main and additional variants get distinct identifiers, and the Key* builders reuse
        /// the main identifiers, so a key-based step and its text-based counterpart share an
        /// identifier.
        /// </summary>
        public const string ProofOfAddressModuleIdentifier = "poa";
        public const string PhotoIdModuleIdentifier = "photoid";
        public const string SelfieModuleIdentifier = "selfie";
        public const string AdditionalPhotoIdModuleIdentifier = "photoid_additional";
        public const string AdditionalProofOfAddressModuleIdentifier = "poa_additional";

        /// <summary>
        /// Main proof-of-address step: a string first argument binds to this overload, while the
        /// private one needs a bool first; after building, six accepted document names are set,
        /// whereas the additional variant sets no list here.
        /// </summary>
        public static DocumentUploadModuleModel GenerateProofOfAddressModule(string title = "Proof of Address", string descriptiveText = null)
        {
            var result = GenerateProofOfAddressModule(false, title, descriptiveText);
            result.AcceptableDocumentTypes = new List<string>
            {
                "Bank statement", "Credit card statement", "Utility bill",
                "House insurance certificate", "Motor insurance certificate", "Letter issued by revenue"
            };
            return result;
        }

        public static DocumentUploadModuleModel GenerateAdditionalProofOfAddressModule(string title = "Proof of Address", string descriptiveText = null)
        {
            return GenerateProofOfAddressModule(true, title, descriptiveText);
        }

        /// <summary>
        /// Photo-ID step that accepts a passport or a driving licence. The identification is verified
        /// immediately only on this main variant.
        /// </summary>
        public static DocumentUploadModuleModel GenerateProofOfIdentityModule(string title = "Proof of Identity", string descriptiveText = null)
        {
            var result = GenerateProofOfIdentityModule(false, title, descriptiveText);
            result.AcceptableDocumentTypes = new List<string>{ "Passport", "Driving license" };
            return result;
        }

        /// <summary>
        /// Additional photo-ID step. It is not verified immediately, and no accepted-document list is set.
        /// </summary>
        public static DocumentUploadModuleModel GenerateAdditionalProofOfIdentityModule(string title = "Proof of Identity", string descriptiveText = null)
        {
            return GenerateProofOfIdentityModule(true, title, descriptiveText);
        }

        public static DocumentUploadModuleModel GenerateSelfieModule(string title = "Please take a clear selfie", string descriptiveHtml = null, string name = "Selfie")
        {
            // Only null falls back to the resource here, so an empty or whitespace descriptiveHtml
            // is kept as given, unlike the address and identity builders, which also replace
            // whitespace.
            var descriptionText = descriptiveHtml ?? DocumentUploadModuleDescriptions.ResourceManager.GetString("SelfieModuleHtmlDescription");

            // The gallery is off and the camera on, whereas the address and identity steps enable
            // both; the key-based selfie uses the same settings.
            var config = DocumentUploadModuleConfig.Generate(autoCrop: true, allowLibrary: false, allowCamera: true, verifyIdentificationImmediately: false);
            var module = DocumentUploadModuleModel.Generate(SelfieModuleIdentifier, title, descriptionText, config);
            // Among the shown builders, only this one sets Name; the key-based selfie does not set
            // it.
            module.Name = name;

            return module;
        }

        /// <summary>
        /// Shared builder for the main and additional proof-of-address steps. Both get the same
        /// capture settings.
        /// </summary>
        private static DocumentUploadModuleModel GenerateProofOfAddressModule(bool isAdditionalModule, string title, string descriptiveHtml)
        {
            var config = DocumentUploadModuleConfig.Generate(autoCrop: true, allowLibrary: true, allowCamera: true, verifyIdentificationImmediately: false);

            // Example: descriptiveHtml "  " with isAdditionalModule true is whitespace, so the
            // text comes from the AdditionalProofOfAddressModuleHtmlDescription resource;
            // ResourceManager.GetString returns null if that name is missing.
            var descriptionText = !string.IsNullOrWhiteSpace(descriptiveHtml) ? descriptiveHtml : (isAdditionalModule ? DocumentUploadModuleDescriptions.ResourceManager.GetString("AdditionalProofOfAddressModuleHtmlDescription") : DocumentUploadModuleDescriptions.ResourceManager.GetString("ProofOfAddressModuleHtmlDescription"));

            // isAdditionalModule is passed through as the fifth argument, while the Key* builders
            // use the four-argument call.
            return DocumentUploadModuleModel.Generate(isAdditionalModule ? AdditionalProofOfAddressModuleIdentifier : ProofOfAddressModuleIdentifier, title, descriptionText, config, isAdditionalModule);
        }

        /// <summary>
        /// Photo-ID capture allows the camera and the gallery. The identification is verified
        /// immediately only when isAdditionalModule is false.
        /// </summary>
        private static DocumentUploadModuleModel GenerateProofOfIdentityModule(bool isAdditionalModule, string title, string descriptiveHtml)
        {
            // Verification follows the negated flag: the main step (false) verifies immediately,
            // and the additional step (true) does not.
            var config = DocumentUploadModuleConfig.Generate(autoCrop: true, allowLibrary: true, allowCamera: true, verifyIdentificationImmediately: !isAdditionalModule);

            // As with proof of address, a null, empty or whitespace descriptiveHtml is replaced by
            // the resource text that matches the variant.
            var descriptionText = !string.IsNullOrWhiteSpace(descriptiveHtml) ? descriptiveHtml : (isAdditionalModule ? DocumentUploadModuleDescriptions.ResourceManager.GetString("AdditionalProofOfIdentityModuleHtmlDescription") : DocumentUploadModuleDescriptions.ResourceManager.GetString("ProofOfIdentityModuleHtmlDescription"));

            return DocumentUploadModuleModel.Generate(isAdditionalModule ? AdditionalPhotoIdModuleIdentifier : PhotoIdModuleIdentifier, title, descriptionText, config, isAdditionalModule);
        }

        /// <summary>
        /// The title and description go in as null; the step carries resource key names in TitleKey
        /// and AcceptableDocumentTypeKeys instead of display strings, with the same capture
        /// settings as the text-based address step.
        /// </summary>
        public static DocumentUploadModuleModel KeyGenerateProofOfAddressModule()
        {
            var config = DocumentUploadModuleConfig.Generate(autoCrop: true, allowLibrary: true, allowCamera: true, verifyIdentificationImmediately: false);

            var result = DocumentUploadModuleModel.Generate(ProofOfAddressModuleIdentifier, null, null, config);
            result.TitleKey = "TitleProofOfAddress";
            
            // The six keys follow the same order as the six display names in the text-based main
            // builder.
            result.AcceptableDocumentTypeKeys = new List<string>
            {
                "AcceptableDocumentBankStatement", "AcceptableDocumentCreditCardStatement", "AcceptableDocumentUtilityBill",
                "AcceptableDocumentHouseInsuranceCertificate", "AcceptableDocumentMotorInsuranceCertificate", "AcceptableDocumentLetterIssuedByRevenue"
            };

            return result;
        }

        /// <summary>
        /// Key-based photo-ID step. It uses the same camera, gallery and verification settings as the
        /// main text-based step.
        /// </summary>
        public static DocumentUploadModuleModel KeyGenerateProofOfIdentityModule()
        {
            // Immediate verification is on, matching the text-based main identity step rather than
            // the additional one.
            var config = DocumentUploadModuleConfig.Generate(autoCrop: true, allowLibrary: true, allowCamera: true, verifyIdentificationImmediately: true);

            var result = DocumentUploadModuleModel.Generate(PhotoIdModuleIdentifier, null, null, config);
            result.TitleKey = "TitleProofOfIdentity";

            result.AcceptableDocumentTypeKeys = new List<string> { "AcceptableDocumentPassport", "AcceptableDocumentDrivingLicense" };

            return result;
        }

        /// <summary>
        /// The capture config matches GenerateSelfieModule; only TitleKey is set, with no
        /// description, Name or document keys.
        /// </summary>
        public static DocumentUploadModuleModel KeyGenerateSelfieModule()
        {
            var config = DocumentUploadModuleConfig.Generate(autoCrop: true, allowLibrary: false, allowCamera: true, verifyIdentificationImmediately: false);

            var result = DocumentUploadModuleModel.Generate(SelfieModuleIdentifier, null, null, config);
            result.TitleKey = "TitleSelfie";

            return result;
        }
    }
}
