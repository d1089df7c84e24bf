/*
 * Response carrying the teleprompter video upload module model alongside the standard result
 * fields.
 */
using TALNEVEX.Mobile.Modules;

namespace TALNEVEX.Mobile.Core.Models
{
    public class DocumentTelePrompterVideoGetDataResponseModel : BaseResponseModel
    {
        public DocumentUploadTelePrompterVideoModuleModel ModuleModel { set; get; }
    }
}
