namespace TALNEVEX.Mobile.Modules
{
    /// <summary>
    /// One selectable option of a field, with optional group and description.
    /// </summary>
    public class FormDataFieldOptionModel
    {
        public string Option { get; set; }

        public string LocalizationKey { get; set; }

        public string OptionGroup { get; set; }

        /// <summary>
        /// Description to provide additional help
        /// </summary>
        public string OptionDescription { get; set; }

        /// <summary>
        /// Decide the option is "Other" may need free text inpu
        /// </summary>
        public bool IsOtherFreeText { get; set; }

        public bool IsDefaultSelected { get; set; }

        public bool IsDisabled { get; set; }
    }
}
