/*
 * Enumerates three rule actions, numbered one to three, so zero matches none.
 */
namespace TALNEVEX.Mobile.Modules
{
    public enum ModuleModelCasePropertyRuleActionType
    {
        UpdateTargetOptionGroup = 1,
        ShowHideTarget = 2,
        ShowHideModule = 3
    }
}
