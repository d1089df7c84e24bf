namespace TALNEVEX.Mobile.Modules
{
    /// <summary>
    /// A case property check whose action is given by ActionType.
    /// </summary>
    public class ModuleModelCasePropertyValidation : ModuleModelCasePropertyBase
    {
        /// <summary>
        /// Initializes a new instance of the ModuleModelCasePropertyValidation class.
        /// </summary>
        public ModuleModelCasePropertyValidation()
        {
        }

        public ModuleModelCasePropertyValidationActionType ActionType { get; set; }
    }
}
