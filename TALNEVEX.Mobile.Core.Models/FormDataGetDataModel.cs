/*
 * Request and response for fetching form data for a group. The response list starts empty, while
 * the request's Fields stays null until set.
 */
using TALNEVEX.Mobile.Modules;
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Core.Models
{
    public class FormDataGetDataModel : BaseModel
    {
        public string GroupIdentifier { get; set; }

        public string Title { get; set; }

        public IList<FormDataFieldModel> Fields { get; set; }
    }

    public class FormDataGetDataResponseModel : BaseResponseModel
    {
        public FormDataGetDataResponseModel()
        {
            Fields = new List<FormDataFieldModel>();
        }

        public IList<FormDataFieldModel> Fields { get; set; }
    }
}
