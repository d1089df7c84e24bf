/*
 * Request and response shapes for uploading and submitting documents and for finishing a package.
 * A submit request names the package, module, file, temp path and case step, and may carry timed
 * video messages. The upload response returns a temp file path and an upload-processing URL.
 */
using TALNEVEX.Mobile.Modules;
using System;
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Core.Models
{
    public class DocumentSubmitModel : BaseModel
    {
        public int PackageId { set; get; }

        public string ModuleIdentifier { get; set; }

        public string Guid { set; get; }

        /// <summary>
        /// 用于上传
        /// </summary>
        public string FileName { set; get; }

        public bool NeedSign { set; get; }

        public bool IsVideo { set; get; }

        public string TempFilePath { get; set; }

        public string Name { get; set; }

        public long CaseStepId { get; set; }

        public IList<DocumentSubmitMessageModel> Messages { get; set; }

        public DocumentUploadModuleConfig Config { get; set; }
    }

    /// <summary>
    /// Request to finish a package, carrying a minimum document count and a flag for skipping terms
    /// and conditions.
    /// </summary>
    public class DocumentFinishModel : BaseModel
    {
        /// <summary>
        /// 包id
        /// </summary>
        public int PackageId { set; get; }

        public int MinimumDocumentCount { set; get; }

        public bool IgnoreTermAndCondtion { set; get; }
    }

    public class DocumentUploadResponseModel : BaseResponseModel
    {
        public string TempFilePath { set; get; }

        public string UploadProcessUrl { set; get; }
    }

    /// <summary>
    /// One timed entry of a video submission, made of a message id, an action, a message text and a
    /// time value.
    /// </summary>
    public class DocumentSubmitMessageModel
    {
        public long JourneyVideoMessageId { set; get; }

        public string Action { set; get; }

        public string Message { set; get; }

        public double Time { set; get; }
    }
}
