namespace TALNEVEX.Mobile.Modules
{
    /// <summary>
    /// Video size and timing limits for the teleprompter recording.
    /// </summary>
    public class DocumentUploadTelePrompterVideoModuleConfigModel
    {
        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// Video recording time limit in seconds
        /// </summary>
        public int LimitSeconds { get; set; }

        /// <summary>
        /// Video recording rate in second per character
        /// </summary>
        public int Rate { get; set; }
    }
}
