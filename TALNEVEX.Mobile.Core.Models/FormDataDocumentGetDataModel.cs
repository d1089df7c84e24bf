/*
 * Requests form document data for one group, flagging whether fields need filling.
 */
using TALNEVEX.Mobile.Modules;

namespace TALNEVEX.Mobile.Core.Models
{
    public class FormDataDocumentGetDataModel : BaseModel
    {
        public string GroupIdentifier { set; get; }

        public bool NeedFillData { set; get; }
    }
}
