namespace TALNEVEX.Mobile.Modules
{
    /// <summary>
    /// Capture and verification switches for a document upload step.
    /// </summary>
    public class DocumentUploadModuleConfig
    {
        /// <summary>
        /// NeedSign starts true so a config built without setting it still requires signing.
        /// </summary>
        public DocumentUploadModuleConfig()
        {
            // default to true
            NeedSign = true;
        }
       
        /// <summary>
        /// In iOS, it is to check whether need to camera funciton to crop image automatically.
        /// </summary>
        public bool AutoCrop { get; set; }

        /// <summary>
        /// Whether allow user to select image from storage
        /// </summary>
        public bool AllowLibrary { get; set; }

        /// <summary>
        /// Whether allow user to upload image file taking from camera
        /// </summary>
        public bool AllowCamera { get; set; }

        /// <summary>
        /// Whether need server to verify identification after image uploaded.
        /// </summary>
        public bool VerifyIdentificationImmediately { get; set; }

        /// <summary>
        /// Indication whether need apply the sign in process
        /// </summary>
        public bool NeedSign { get; set; }

        /// <summary>
        /// max length for the upload image, if length large than this value, image will be compressed -> 0 represent no limit
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// Identify the step name of the process, different steps may bring different behaviors, so identify is very important!
        /// Has value when VerifyIdentificationImmediately is true
        /// </summary>
        public string StepName { get; set; }

        /// <summary>
        /// Has value when VerifyIdentificationImmediately is true
        /// Dictates the step should a request be triggerred
        /// </summary>
        public bool StepAllowRequest { get; set; }

        /// <summary>
        /// Has value when VerifyIdentificationImmediately is true
        /// Dictates the step should a upload be triggerred
        /// </summary>
        public bool StepAllowUpload { get; set; }

        /// <summary>
        /// AutoCrop, AllowLibrary and AllowCamera have no default and must be passed; MaxLength,
        /// StepName and the step flags stay at their defaults, zero, null and false, and must be
        /// set afterwards when needed.
        /// </summary>
        public static DocumentUploadModuleConfig Generate(bool autoCrop, bool allowLibrary, bool allowCamera, bool verifyIdentificationImmediately = false, bool needSign = true)
        {
            return new DocumentUploadModuleConfig
            {
                AutoCrop = autoCrop,
                AllowCamera = allowCamera,
                AllowLibrary = allowLibrary,
                VerifyIdentificationImmediately = verifyIdentificationImmediately,
                NeedSign = needSign
            };
        }
    }
}
