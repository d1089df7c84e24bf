/*
 * Enumerates ten kinds of module, from login through finish, status and error.
 */
namespace TALNEVEX.Mobile.Modules
{
    public enum ModuleType
    {
        Login,
        DocumentUpload,
        FormDocument,
        FormData,
        FormDataDocument,
        Finish,
        Information,
        GeolocationTagging,
        Status,
        Error
    }
}
