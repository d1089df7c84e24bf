/*
 * Extends the document upload step with teleprompter texts, a consent text and video settings; the
 * inherited constructor sets the module type to DocumentUpload, and TextModels starts as an empty
 * list.
 */
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Modules
{
    public class DocumentUploadTelePrompterVideoModuleModel : DocumentUploadModuleModel
    {
        public DocumentUploadTelePrompterVideoModuleModel()
        {
            TextModels = new List<DocumentUploadTelePrompterVideoModuleTextModel>();
        }

        public DocumentUploadTelePrompterVideoModuleTextModel ConsentTextModel { get; set; }

        public IList<DocumentUploadTelePrompterVideoModuleTextModel> TextModels { get; set; }

        public string ConsentText { get; set; }

        public DocumentUploadTelePrompterVideoModuleConfigModel VideoConfig { get; set; }
    }
}
