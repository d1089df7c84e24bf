/*
 * Pairs a package id with a document number, without the BaseModel fields.
 */
using TALNEVEX.Mobile.Modules;

namespace TALNEVEX.Mobile.Core.Models
{
    public class ImproveUploadUploadsFinishedModel
    {
        public int PackageId { get; set; }

        public int DocumentNumber { get; set; }
    }
}
