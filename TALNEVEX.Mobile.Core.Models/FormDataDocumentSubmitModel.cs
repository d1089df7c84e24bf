/*
 * Submits a filled form document for one step, with the module model, an opt-out flag and special
 * fields.
 */
using TALNEVEX.Mobile.Modules;
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Core.Models
{
    public class FormDataDocumentSubmitModel : BaseModel
    {
        public long StepId { set; get; }

        public string StepName { set; get; }

        public FormDataDocumentModuleModel ModuleModel { set; get; }

        public bool IsOptOut { set; get; }

        /// <summary>
        /// Null unless assigned, because no constructor here fills it.
        /// </summary>
        public IList<FormDocumentSpecialField> SpecialFields { set; get; }
    }
}
