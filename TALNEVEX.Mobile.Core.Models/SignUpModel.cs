/*
 * Sign-up flow shapes: a submit with form fields returns a case id, and a query by that case id
 * returns whether it is ready.
 */
using TALNEVEX.Mobile.Modules;
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Core.Models
{
    public class SignUpSubmitModel : BaseModel
    {
        public IList<FormDataFieldModel> Fields { set; get; }

        /// <summary>
        /// Fields starts empty so entries can be added directly.
        /// </summary>
        public SignUpSubmitModel()
        {
            Fields = new List<FormDataFieldModel>();
        }
    }

    public class SignUpSubmitResponseModel : BaseResponseModel
    {
        public long CaseCommonId { set; get; }
    }

    public class SignUpQueryModel : BaseModel
    {
        public long CaseCommonId { set; get; }
    }

    public class SignUpQueryResponseModel : BaseResponseModel
    {
        public bool IsReady { set; get; }
    }
}
