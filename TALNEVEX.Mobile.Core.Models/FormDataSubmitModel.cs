/*
 * Submits form field values for an account, customer and package. The response returns a package
 * id and a birth date as a string.
 */
using TALNEVEX.Mobile.Modules;
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Core.Models
{
    public class FormDataSubmitModel : BaseModel
    {
        public FormDataSubmitModel()
        {
            // Starts empty so fields can be added directly.
            Fields = new List<FormDataFieldModel>();
        }

        public string AccountId { set; get; }

        public int CustomerId { set; get; }

        public int PackageId { set; get; }

        public IList<FormDataFieldModel> Fields { set; get; }
    }

    public class FormDataSubmitResponseModel : BaseResponseModel
    {
        public int PackageId { get; set; }

        public string BirthDate { get; set; }
    }
}
