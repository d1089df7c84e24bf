/*
 * State for a photo or document upload step typed to DocumentUploadModuleModel. The content
 * settings are plain auto-properties that raise no notification: photo, page type, selfie and
 * library options, help HTML and the explanation image path. A view reads them when it binds and
 * is not told of later changes. The Show* flags and ProgressText raise PropertyChanged on every
 * set, so the UI can switch buttons and status indicators while the step runs.
 */
using TALNEVEX.Mobile.Modules;
using Xamarin.Forms;

namespace KnowYourCustomer.ViewModels.Wizard
{
    public class PhotoViewModel : WizardBaseViewModel<DocumentUploadModuleModel>
    {
        private bool _showStatusWarning;
        private bool _showButtonLibrary;
        private bool _showButtonRecord;
        private string _progressText;
        private bool _showButtonTakePhoto;
        private bool _showStatusError;
        private bool _showStatusSuccess;
        private bool _showStatusUploading;

        public ImageSource Photo
        {
            get; set;
        }

        public string PageType
        {
            get; set;
        }

        public bool IsSelfie
        {
            get; set;
        }

        public bool AllowLibrary
        {
            get;set;
        }

        public string DescriptiveTextHtml
        {
            get; set;
        }

        public string ExplanationImagePath
        {
            get; set;
        }

        public string AdditionalHelpHtml
        {
            get; set;
        }

        /// <summary>
        /// Stored separately rather than computed from DescriptiveTextHtml, so whoever sets the
        /// HTML must set this flag to match.
        /// </summary>
        public bool HasDescriptiveTextHtml
        {
            get; set;
        }

        /// <summary>
        /// Passes no navigation, so the inherited navigation helpers do nothing until Navigation is
        /// assigned.
        /// </summary>
        public PhotoViewModel() : base()
        {
        }

        public bool ShowButtonTakePhoto
        {
            get { return _showButtonTakePhoto; }
            set
            {
                _showButtonTakePhoto = value;
                OnPropertyChanged(nameof(ShowButtonTakePhoto));
            }
        }

        /// <summary>
        /// The four status flags are independent. Setting one never clears the others, so callers
        /// must switch them as a group to show a single status.
        /// </summary>
        public bool ShowStatusUploading
        {
            get { return _showStatusUploading; }
            set
            {
                _showStatusUploading = value;
                OnPropertyChanged(nameof(ShowStatusUploading));
            }
        }

        public bool ShowStatusSuccess
        {
            get { return _showStatusSuccess; }
            set
            {
                _showStatusSuccess = value;
                OnPropertyChanged(nameof(ShowStatusSuccess));
            }
        }

        public bool ShowStatusError
        {
            get { return _showStatusError; }
            set
            {
                _showStatusError = value;
                OnPropertyChanged(nameof(ShowStatusError));
            }
        }

        public bool ShowButtonLibrary
        {
            get { return _showButtonLibrary; }
            set
            {
                _showButtonLibrary = value;
                OnPropertyChanged(nameof(ShowButtonLibrary));
            }
        }

        public bool ShowStatusWarning
        {
            get { return _showStatusWarning; }
            set
            {
                _showStatusWarning = value;
                OnPropertyChanged(nameof(ShowStatusWarning));
            }
        }

        public bool ShowButtonRecord
        {
            get { return _showButtonRecord; }
            set
            {
                _showButtonRecord = value;
                OnPropertyChanged(nameof(ShowButtonRecord));
            }
        }

        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                _progressText = value;
                OnPropertyChanged(nameof(ProgressText));
            }
        }
    }
}
