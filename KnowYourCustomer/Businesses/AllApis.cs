/*
 * String constants naming server endpoints: a test controller name and, under AppApi, a handler
 * path plus action names for login, package creation and several support-document upload variants.
 */
namespace KnowYourCustomer.Businesses
{
    public static class AllApis
    {
        public static class _Test
        {
            public static string Controller = "ImportLead";
        }

        public static class AppApi
        {
            /// <summary>
            /// These are public static fields rather than const or readonly, so any code can
            /// reassign them at runtime and every later reader sees the new value.
            /// </summary>
            public static string Controller = "app_api.ashx";
            public static string Login = "KYCL_login";
            public static string LoginFlexible = "LoginFlexible";
            public static string CreatePackage = "CreatePackage";
            public static string CreateSupportDocument = "CreateSupportDocument";
            public static string UploadSupportDocument = "UploadSupportDocument";
            public static string IdentityUploadAndVerify = "IdentityUploadAndVerify";
            public static string IdentityUploadSupportDocument = "IdentityUploadSupportDocument";
            public static string UploadsFinished = "UploadsFinished";
            public static string FlexibleUploadSupportDocument = "FlexibleUploadSupportDocument";
            public static string ImproveUploadDocument = "ImproveUploadDocument";
            public static string ImproveUploadCreateSupportDocument = "ImproveUploadCreateSupportDocument";
            public static string ImproveUploadUploadsFinished = "ImproveUploadUploadsFinished";
        }
    }
}
