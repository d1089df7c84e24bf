/*
 * Text for the finish step, replaced by FinishModuleModel.Localize when TextKey is set.
 */
namespace TALNEVEX.Mobile.Modules
{
    public class FinishModuleDocumentConfigModel
    {
        public string Text { get; set; }

        public string TextKey { get; set; }
    }
}
