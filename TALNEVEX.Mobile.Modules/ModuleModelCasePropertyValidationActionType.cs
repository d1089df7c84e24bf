/*
 * Enumerates four validation actions, numbered from one, so zero matches none.
 */
namespace TALNEVEX.Mobile.Modules
{
    public enum ModuleModelCasePropertyValidationActionType
    {
        FillOneOfMultiple = 1,
        BanOptions = 2,
        ExpectAtLeastOneFieldHasGivenValue = 3,
        AlwaysOptional = 4
    }
}
