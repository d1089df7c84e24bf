namespace TALNEVEX.Mobile.Modules
{
    /// <summary>
    /// Display and signing settings of a document screen.
    /// </summary>
    public class FormDocumentModuleConfig
    {
        /// <summary>
        /// NeedSign starts true so a config left unset still requires signing.
        /// </summary>
        public FormDocumentModuleConfig()
        {
            // default to true
            NeedSign = true;
        }

        /// <summary>
        /// Indicates whether need sign after document displaied
        /// </summary>
        public bool NeedSign { get; set; }

        /// <summary>
        /// Terms and Conditions for the document need displaying,explicit to show individual document term and condition
        /// </summary>
        public string TermAndCondition { get; set; }

        /// <summary>
        /// Text for the next button
        /// </summary>
        public string NextButtonText { get; set; }

        /// <summary>
        /// Indicate a template container name for the document module
        /// </summary>
        public string TemplatesContainerName { get; set; }
    }
}
