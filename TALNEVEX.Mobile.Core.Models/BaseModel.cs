/*
 * Shared request base for the request models here, carrying caller identity, access codes,
 * quality-check data and client details.
 */
using System;

namespace TALNEVEX.Mobile.Core.Models
{
    public class BaseModel
    {
        public string CustomerIdentifier { set; get; }

        public string AccessCode { set; get; }

        public string AccessCodeWithBroker { get; set; }

        public QualityCheckModel QualityCheckModel { set; get; }

        public bool IsBrokerAssisted { get; set; }

        public string AppVersion { set; get; }

        public string Language { get; set; }

        public DateTime? RequestUtcTime { set; get; }

        public BaseModel()
        {
            // Stamped when the object is built, not when it is sent, and callers may overwrite or
            // clear it.
            RequestUtcTime = DateTime.UtcNow;
        }
    }
}
