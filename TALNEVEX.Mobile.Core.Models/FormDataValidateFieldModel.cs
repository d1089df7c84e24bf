/*
 * Request to validate one named value against a field validator, and a response with the verdict
 * and any error text.
 */
using TALNEVEX.Mobile.Modules;

namespace TALNEVEX.Mobile.Core.Models
{
    public class FormDataValidateFieldModel : BaseModel
    {
        public string FieldValidator { set; get; }

        public string Value { set; get; }

        public string Name { set; get; }
    }

    public class FormDataValidateFieldResponseModel : BaseResponseModel
    {
        public bool IsValid { set; get; }

        public string Error { set; get; }
    }
}
