/*
 * Links a field identifier to a FormDocumentSpecialFieldAction; the parameterless constructor
 * leaves Identifier null and Action at the enum's default value.
 */
namespace TALNEVEX.Mobile.Modules
{
    public class FormDocumentSpecialField
    {
        public FormDocumentSpecialField()
        {
        }

        public FormDocumentSpecialField(string identifier, FormDocumentSpecialFieldAction action)
        {
            Identifier = identifier;
            Action = action;
        }

        public string Identifier { get; set; }

        public FormDocumentSpecialFieldAction Action { get; set; }
    }
}
