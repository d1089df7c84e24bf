/*
 * One text fragment, with a bold flag, inside a teleprompter text model.
 */
namespace TALNEVEX.Mobile.Modules
{
    public class DocumentUploadTelePrompterVideoModuleTextItemModel
    {
        public bool IsBold { get; set; }

        public string Text { get; set; }
    }
}
