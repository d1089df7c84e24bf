/*
 * One candidate set of supporting document texts; the inherited IsMatch, called by
 * DocumentUploadModuleModel.ProcessCaseProperties, decides whether it fits a case.
 */
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Modules
{
    public class DocumentUploadModuleSupportingDocuments : ModuleModelFieldUpdateBase
    {
        public string SupportingDocumentsStart { get; set; }

        public IList<string> SupportingDocuments { get; set; }

        public string SupportingDocumentsSummary { get; set; }
    }
}
