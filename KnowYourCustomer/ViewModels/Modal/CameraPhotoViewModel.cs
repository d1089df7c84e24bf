/*
 * Drives a take, review and use cycle for a single document photo. TakeCommand has the camera
 * write to a temporary file named after the target plus ".tmp", then shows a preview with Retake
 * and Use. UseCommand resizes that temporary image, writes it under the target name, deletes the
 * temporary file and calls the camera's Use. RetakeCommand clears the preview, and BackCommand
 * deletes the temporary file before closing the modal. The three camera commands share one lock
 * and the IsBusy flag, so only one runs at a time.
 */
using System;
using System.Windows.Input;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Views.Modal;
using Xamarin.Forms;
using TALNEVEX.Mobile.Modules;
using Common.XamarinForms.Platform;

namespace KnowYourCustomer.ViewModels.Modal
{
    public class CameraPhotoViewModel : BaseViewModel
    {
        private static readonly IFileHelper FileHelper = DependencyService.Get<IFileHelper>();

        private readonly ICameraPhoto _cameraPhoto;
        private readonly string _file;
        private readonly string _fileTemp;
        /// <summary>
        /// Passed unchanged to PhotoHelper.ReadAndResize when the photo is used.
        /// </summary>
        private readonly int _max;
        private readonly DocumentUploadModuleModel _model;
        /// <summary>
        /// Shared by the Take, Retake and Use handlers, so checking and setting IsBusy happens as
        /// one step and two quick taps cannot both pass the check.
        /// </summary>
        private object _commandLocker = new object();
        private string _previewFile;
        private bool _showPhoto;
        private bool _showRetake;
        private bool _showTake;
        private bool _showUse;
        private bool _hasDescriptiveTextHtml;
        private WebViewSource _descriptiveTextHtmlSource;

        public CameraPhotoViewModel(DocumentUploadModuleModel model, string file, ICameraPhoto cameraPhoto,
            INavigation navigation, int max) : base()
        {
            _file = file;
            // Every temporary-file operation uses this name, so the target file is written only
            // once the user accepts the photo.
            _fileTemp = _file + ".tmp";
            _cameraPhoto = cameraPhoto;
            _max = max;
            _model = model;
            TakeCommand = new Command(TakeCommandHandler);
            RetakeCommand = new Command(RetakeCommandHandler);
            UseCommand = new Command(UseCommandHandler);
            BackCommand = new Command(async () =>
            {
                // Removes any unaccepted capture before the modal closes.
                await FileHelper.DeleteAsync(ModuleHelper.CurrentAccessCodeAsPath, _fileTemp);
                await navigation.PopModalAsync();
            });

            ShowTake = true;
            Title = model.Title;
            Description = model.Text;

            if (!string.IsNullOrEmpty(model.DescriptiveTextHtml))
            {
                HasDescriptiveTextHtml = true;
                DescriptiveTextHtmlSource = EncapsulateWebViewSourceForHtml(model.DescriptiveTextHtml);
            }
        }

        public bool ShowTake
        {
            get => _showTake;

            set
            {
                _showTake = value;
                OnPropertyChanged("ShowTake");
            }
        }

        public bool ShowRetake
        {
            get => _showRetake;

            set
            {
                _showRetake = value;
                OnPropertyChanged("ShowRetake");
            }
        }

        public bool ShowUse
        {
            get => _showUse;

            set
            {
                _showUse = value;
                OnPropertyChanged("ShowUse");
            }
        }

        public bool ShowPhoto
        {
            get => _showPhoto;
            set
            {
                _showPhoto = value;
                OnPropertyChanged("ShowPhoto");
            }
        }

        public string PreviewFile
        {
            get => _previewFile;

            set
            {
                _previewFile = value;
                OnPropertyChanged("PreviewFile");
            }
        }

        public bool HasDescriptiveTextHtml
        {
            get => _hasDescriptiveTextHtml;
            set
            {
                _hasDescriptiveTextHtml = value;
                OnPropertyChanged("HasDescriptiveTextHtml");
            }
        }

        public WebViewSource DescriptiveTextHtmlSource
        {
            get => _descriptiveTextHtmlSource;
            set
            {
                _descriptiveTextHtmlSource = value;
                OnPropertyChanged("DescriptiveTextHtmlSource");
            }
        }

        public ICommand TakeCommand { get; }
        public ICommand RetakeCommand { get; }
        public ICommand UseCommand { get; }
        public ICommand BackCommand { get; }

        private void TakeCommandHandler(object sender)
        {
            lock (_commandLocker)
            {
                // In this handler IsBusy stays true after the method returns. It is cleared only
                // in the capture callback or when the call throws, so no other command can run
                // while the camera is working.
                if (IsBusy)
                    return;
                IsBusy = true;
            }

            try
            {
                var fileTempPath = FileHelper.GetFilePath(ModuleHelper.CurrentAccessCodeAsPath, _fileTemp);
                // The pair hands the camera the full temporary path together with the callback to
                // run when it reports a capture.
                _cameraPhoto.Take(new System.Collections.Generic.KeyValuePair<string, Action>(fileTempPath, () =>
                {
                    PreviewFile = fileTempPath;
                    ShowPhoto = true;
                    ShowRetake = true;
                    ShowUse = true;
                    ShowTake = false;
                    // IsBusy is cleared before the automatic Use below is queued; otherwise
                    // UseCommandHandler would see the flag and return at once.
                    IsBusy = false;

                    // Cross Platform Async Model will have the previeFile by UI Binding.
                    // Need to call UseCommand here to skip the confirm UI Step.
                    if (App.IsLorvara)
                    {
                        // When App.IsLorvara is set and the module is a selfie, the review step is
                        // skipped and the photo is used straight away.
                        if (_model.ModuleIdentifier == ModuleHelper.TypeSelfie)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UseCommandHandler(null);
                            });
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                IsBusy = false;
            }
        }

        private void RetakeCommandHandler(object sender)
        {
            lock (_commandLocker)
            {
                if (IsBusy)
                    return;
                IsBusy = true;
            }

            try
            {
                // The preview is cleared before the camera is reset, and the buttons switch back
                // to Take only if Retake does not throw.
                PreviewFile = null;
                ShowPhoto = false;
                _cameraPhoto.Retake();
                ShowTake = true;
                ShowRetake = false;
                ShowUse = false;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            // Reached both on success and after a logged exception, so this handler never leaves
            // the screen locked.
            IsBusy = false;
        }

        private async void UseCommandHandler(object sender)
        {
            lock (_commandLocker)
            {
                if (IsBusy)
                    return;
                IsBusy = true;
            }

            try
            {
                // An exception here or in the next steps skips the steps that remain: the
                // temporary file stays and _cameraPhoto.Use is not called.
                var resizedResult = await PhotoHelper.ReadAndResize(_fileTemp, _max);

                await FileHelper.WriteAsync(ModuleHelper.CurrentAccessCodeAsPath, _file,
                    resizedResult);

                await FileHelper.DeleteAsync(ModuleHelper.CurrentAccessCodeAsPath, _fileTemp);

                // Called last, after the resized photo is written and the temporary file is
                // deleted.
                _cameraPhoto.Use();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Encapsulate as html string to HtmlWebViewSource.
        /// </summary>
        /// <param name="html">html content string.</param>
        /// <returns>HtmlWebViewSource object.</returns>
        private static HtmlWebViewSource EncapsulateWebViewSourceForHtml(string html)
        {
            // The fragment is placed inside a full page with a UTF-8 charset and white text on a
            // transparent background. The CSS braces are doubled because this is an interpolated
            // string.
            html = $@"
<html>
<head>
    <meta charset='utf-8' />
    <style type='text/css'>
        html, body, p, table, div{{ padding: 0; margin: 0; font-family: 'Arial';font-size: 14px; background: transparent; color: white; }}
        ul{{ padding: 0 0 0 15px; margin:0; }}
        table{{ width: 100%; }}
        p{{ padding: 2px 0;}}
    </style>
</head>
<body>
{html}
</body>
</html>";

            return new HtmlWebViewSource
            {
                BaseUrl = DependencyService.Get<IBaseUrl>().Get(),
                Html = html
            };
        }
    }
}
