/*
 * Groups text fragments with an Action string and a message id; TextItemModels starts empty and
 * JourneyVideoMessageId is zero until assigned.
 */
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Modules
{
    public class DocumentUploadTelePrompterVideoModuleTextModel
    {
        public DocumentUploadTelePrompterVideoModuleTextModel()
        {
            TextItemModels = new List<DocumentUploadTelePrompterVideoModuleTextItemModel>();
        }

        public IList<DocumentUploadTelePrompterVideoModuleTextItemModel> TextItemModels { get; set; }

        public string Action { get; set; }

        public long JourneyVideoMessageId { get; set; }
    }
}
