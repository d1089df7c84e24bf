/*
 * Hosts a modal camera page for recording a video while prompt text is shown on screen. The
 * constructor copies optional video settings from the module model and creates a view model that
 * receives this page as its ITelePrompterVideo. Process fills the prompt labels. VideoStop stops
 * the camera preview, raises FinishEvent with the view model's messages and closes the modal. On
 * Android, the camera container is padded so the preview keeps Toolkit.VideoExpectedRatio.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Common.XamarinForms.Platform;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.ViewModels.Modal;
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TelePrompterVideoPage : BaseModalPage, ITelePrompterVideo
    {
        #region Variables

        private readonly TelePrompterVideoViewModel _viewModel;

        #endregion

        #region Properties

        public int VideoHeight { get; }
        
        public int VideoWidth { get; }
        
        public int VideoRate { get; }
        
        public int VideoLimitSeconds { get; }

        #endregion
        
        #region Constructors

        public TelePrompterVideoPage(DocumentUploadTelePrompterVideoModuleModel model, string file)
        {
            // When VideoConfig is null, all four video properties keep their default of 0.
            if (model.VideoConfig != null)
            {
                VideoHeight = model.VideoConfig.Height;
                VideoWidth = model.VideoConfig.Width;
                VideoRate = model.VideoConfig.Rate;
                VideoLimitSeconds = model.VideoConfig.LimitSeconds;
            }
                    
            InitializeComponent();

            On<iOS>().SetUseSafeArea(true);
            
            // The view model is built after InitializeComponent, so named elements such as
            // MyCameraPreview already exist before it can call back into this page.
            _viewModel = new TelePrompterVideoViewModel(model, file, this, Navigation);
            BindingContext = _viewModel;
            _viewModel.ShowStart = true;
        }
        
        #endregion

        public void VideoStart(string file)
        {
            MyCameraPreview.VideoStart(file);
        }

        public async void VideoStop()
        {
            MyCameraPreview.VideoStop();
            // The event is raised with a null sender before the page is popped, so subscribers get
            // the view model's Messages while the modal is still on the stack.
            FinishEvent?.Invoke(null, _viewModel.Messages);
            await Navigation.PopModalAsync();
        }

        public void Process(DocumentUploadTelePrompterVideoModuleTextModel textModel)
        {
            // Clearing first makes each prompt replace the previous text instead of appending to
            // it.
            LabelText.FormattedText.Spans.Clear();

            var pleaseSay = textModel.Action;
            // A null or empty Action falls back to the translated "TextPleaseSay" text.
            if (string.IsNullOrEmpty(pleaseSay))
            {
                pleaseSay = "TextPleaseSay".Translate();
            }
            LabelPleaseSay.Text = pleaseSay;

            foreach (var textItem in textModel.TextItemModels)
            {
                var span = new Span
                {
                    Text = textItem.Text
                };

                // Bold items are also drawn in App.ColorInfo to stand out, and all other items use
                // App.ColorDefault.
                if (textItem.IsBold)
                {
                    span.FontAttributes = FontAttributes.Bold;
                    span.TextColor = App.ColorInfo;
                }
                else
                {
                    span.TextColor = App.ColorDefault;
                }

                LabelText.FormattedText.Spans.Add(span);
            }
        }

        
        public event EventHandler<IList<DocumentSubmitMessageModel>> FinishEvent;

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back button, so it cannot close the recording
            // page.
            return true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (Helpers.DeviceHelper.IsAndroid())
            {
                // Early layout passes can report a zero size, and padding is skipped for those;
                // the padding itself is computed from the camera container's size, not from width
                // and height.
                if (width > 0 && height > 0)
                {
                    var containerWidth = ContentViewMyCamera.Width;
                    var containerHeight = ContentViewMyCamera.Height;
                    var videoRatio = Toolkit.VideoExpectedRatio;
                    
                    double padding;

                    if (containerWidth < containerHeight)
                    {
                        // Portrait example: a 400x800 container with ratio 0.75 gives 0.5 < 0.75,
                        // so the padding is (800 - 400 / 0.75) / 2 ≈ 133.3 at top and bottom,
                        // which leaves 400x533.3, a ratio of 0.75.
                        if (containerWidth * 1.0 / containerHeight < videoRatio)
                        {
                            padding = (containerHeight - containerWidth / videoRatio) / 2;
                            ContentViewMyCamera.Padding = new Thickness(0, padding);
                        }
                        else
                        {
                            padding = (containerWidth - containerHeight * videoRatio) / 2;
                            ContentViewMyCamera.Padding = new Thickness(padding, 0);
                        }
                    }
                    else
                    {
                        // Landscape compares height over width instead: an 800x400 container gives
                        // 0.5 < 0.75, so about 133.3 goes on the left and on the right.
                        if (containerHeight * 1.0 / containerWidth < Toolkit.VideoExpectedRatio)
                        {
                            padding = (containerWidth - containerHeight / videoRatio) / 2;
                            ContentViewMyCamera.Padding = new Thickness(padding, 0);
                        }
                        else
                        {
                            padding = (containerHeight - containerWidth * videoRatio) / 2;
                            ContentViewMyCamera.Padding = new Thickness(0, padding);
                        }
                    }
                }
            }
        }
    }
}
