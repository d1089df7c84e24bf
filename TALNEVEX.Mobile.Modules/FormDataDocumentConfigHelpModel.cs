namespace TALNEVEX.Mobile.Modules
{
    /// <summary>
    /// Shows a help modal when a given field takes a given value.
    /// </summary>
    public class FormDataDocumentConfigHelpModel
    {
        /// <summary>
        /// The identifier of the field which the trigger would be waiting to get the value changed
        /// </summary>
        public string FieldIdentifier { get; set; }

        /// <summary>
        /// The value of the interested field which trigger knows it need to show focus help modal
        /// </summary>
        public string TriggerValue { get; set; }

        /// <summary>
        /// The detail setting of the focus helping modal
        /// </summary>
        public HelpConfigModel HelpConfig { get; set; }

        /// <summary>
        /// Matches a field by FieldIdentifier and compares its value with TriggerValue.
        /// </summary>
        public static FormDataDocumentConfigHelpModel Generate(string fieldId, string triggerVal, HelpConfigModel config)
        {
            return new FormDataDocumentConfigHelpModel
            {
                FieldIdentifier = fieldId,
                TriggerValue = triggerVal,
                HelpConfig = config
            };
        }
    }
}
