namespace TALNEVEX.Mobile.Modules
{
    /// <summary>
    /// Texts that replace a module's own when the case properties match; an empty text leaves the
    /// module's in place.
    /// </summary>
    public class ModuleModelFieldUpdate : ModuleModelFieldUpdateBase
    {
        public string Name { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string ErrorMessageMandatory { get; set; }

        public string GroupTitle { get; set; }

        public string GroupTitleSub { get; set; }
    }
}
