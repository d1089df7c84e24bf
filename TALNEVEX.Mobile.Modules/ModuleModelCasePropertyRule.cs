namespace TALNEVEX.Mobile.Modules
{
    /// <summary>
    /// A case property rule whose action is given by ActionType.
    /// </summary>
    public class ModuleModelCasePropertyRule : ModuleModelCasePropertyBase
    {
        /// <summary>
        /// Initializes a new instance of the ModuleModelCasePropertyRule class.
        /// </summary>
        public ModuleModelCasePropertyRule()
        {
        }

        public ModuleModelCasePropertyRuleActionType ActionType { get; set; }
    }
}
