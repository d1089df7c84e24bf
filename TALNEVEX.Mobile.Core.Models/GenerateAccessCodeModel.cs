/*
 * Requests an access code for a case; the response adds no fields to the base.
 */
namespace TALNEVEX.Mobile.Core.Models
{
    public class GenerateAccessCodeModel : BaseModel
    {
        public long CaseCommonId { set; get; }
    }

    public class GenerateAccessCodeResponseModel : BaseResponseModel
    {
    }
}
