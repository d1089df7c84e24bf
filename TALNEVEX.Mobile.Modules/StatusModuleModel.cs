namespace TALNEVEX.Mobile.Modules
{
    /// <summary>
    /// A module fixed to ModuleType.Status.
    /// </summary>
    public class StatusModuleModel : ModuleModel
    {
        /// <summary>
        /// Initializes a new instance of the StatusModuleModel class.
        /// </summary>
        public StatusModuleModel()
            :
            base(ModuleType.Status)
        {
        }

        public string Status { get; set; }
        public string Broadcast { get; set; }
    }
}
