/*
 * An identifier and name pair for a document listed in FormDocumentModuleModel.Documents, settable
 * through the constructor or the properties.
 */
namespace TALNEVEX.Mobile.Modules
{
    public class FormDocumentItem
    {
        public FormDocumentItem()
        {
        }

        public FormDocumentItem(string id, string name)
        {
            Identifier = id;
            Name = name;
        }

        public string Identifier { get; set; }

        public string Name { get; set; }
    }
}
