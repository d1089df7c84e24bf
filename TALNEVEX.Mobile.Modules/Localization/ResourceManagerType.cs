/*
 * Enumerates five resource categories, numbered from zero in the order declared.
 */
namespace TALNEVEX.Mobile.Modules.Localization
{
    public enum ResourceManagerType
    {
        Common, 
        FormData,
        Document,
        GeolocationTagging,
        Information  
    }
}
