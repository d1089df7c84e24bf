/*
 * Request to preview a form document by identifier, carrying special fields, field lists grouped
 * under string keys and a templates container name.
 */
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Core.Models
{
    public class FormDocumentPreviewModel : BaseModel
    {
        /// <summary>
        /// Both collections start empty so callers can add to them directly.
        /// </summary>
        public FormDocumentPreviewModel()
        {
            SpecialFields = new List<FormDocumentSpecialField>();
            DocumentFieldsDic = new Dictionary<string, IList<FormDataFieldModel>>();
        }

        public string Identifier { set; get; }

        public IList<FormDocumentSpecialField> SpecialFields { set; get; }

        public IDictionary<string, IList<FormDataFieldModel>> DocumentFieldsDic { set; get; }

        public string TemplatesContainerName { get; set; }
    }
}
