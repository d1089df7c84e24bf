/*
 * Hosts a camera view in a portrait modal page for taking one photo, front-facing when isFront is
 * set. The page passes itself to CameraPhotoViewModel as ICameraPhoto, so the view model drives
 * capture through Take, Retake and Use. Use closes the modal and raises FinishEvent. On Android,
 * each size change pads the camera container so the visible preview keeps the expected aspect
 * ratio.
 */
using System;
using System.Collections.Generic;
using Common.XamarinForms.Platform;
using Common.XamarinForms.Platform.CustomizedUi;
using KnowYourCustomer.ViewModels.Modal;
using TALNEVEX.Mobile.Modules;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CameraPhotoPage : CustomizedPortraitPage, ICameraPhoto
    {
        private readonly double _expectedRatio;

        public CameraPhotoPage(DocumentUploadModuleModel model, string file, bool isFront, int max)
        {
            // Front camera uses the toolkit's video ratio; other cameras use 0.75, a
            // width-to-height ratio of 3:4.
            _expectedRatio = isFront ? Toolkit.VideoExpectedRatio : 0.75;
            // When max is zero or less, PhotoHeight and PhotoWidth stay 0; both are get-only, so
            // only this constructor can set them.
            if (max > 0)
            {
                PhotoHeight = max;
                PhotoWidth = max;
            }
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            if (isFront)
                MyCameraForPhoto.Camera = MyCameraForPhotoOptions.Front;

            BindingContext = new CameraPhotoViewModel(model, file, this, Navigation, max);

        }

        public int PhotoHeight { get; }
        public int PhotoWidth { get; }

        public void Take(KeyValuePair<string, Action> pathAndAction)
        {
            // The device rotation is stored before the capture starts, so PhotoHelper has it when
            // the photo is taken.
            Helpers.PhotoHelper.SetCurrentPhotoRotation(Toolkit.AccelerometerDeviceRotation);
            MyCameraForPhoto.PhotoTake(pathAndAction);

        }

        public void Retake()
        {
            MyCameraForPhoto.PreviewStart();
        }

        public void Use()
        {
            // The pop is queued on the main thread, so FinishEvent, raised with null sender and
            // args, may fire before the page is removed.
            Device.BeginInvokeOnMainThread(() => { Navigation.PopModalAsync(); });
            FinishEvent?.Invoke(null, null);
        }

        public event EventHandler FinishEvent;
        protected override bool OnBackButtonPressed()
        {
            // Returning true blocks the hardware back button, so Use is the page's own way to
            // close the modal.
            return true;
        }


        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Helpers.DeviceHelper.IsAndroid())
            {
                if(width<=0 || height<=0 ) return;

                var showedWidth = ContentViewMyCameraForPhoto.Width;
                var showedHeight = ContentViewMyCameraForPhoto.Height;
                var ratio = _expectedRatio;
                // Portrait example: width 300, height 600, ratio 0.75 gives real 0.5, below the
                // ratio, so top = (600 - 300 / 0.75) / 2 = 100 and the preview area becomes
                // 300x400.
                if (showedWidth < showedHeight)
                {
                    var real = 1d * showedWidth / showedHeight;
                    if (real < ratio)
                    {
                        var top = (showedHeight - showedWidth / ratio) / 2;
                        ContentViewMyCameraForPhoto.Padding = new Thickness(0, top);
                    }
                    else
                    {
                        var left = (showedWidth - showedHeight * ratio) / 2;
                        ContentViewMyCameraForPhoto.Padding = new Thickness(left, 0);
                    }
                }
                else
                {
                    // In landscape, height/width is compared with the ratio, and the padding moves
                    // to the axis that is too long.
                    var real = 1d * showedHeight / showedWidth;
                    if (real < ratio)
                    {
                        var left = (showedWidth - showedHeight / ratio) / 2;
                        ContentViewMyCameraForPhoto.Padding = new Thickness(left, 0);
                    }
                    else
                    {
                        var top = (showedHeight - showedWidth * ratio) / 2;
                        ContentViewMyCameraForPhoto.Padding = new Thickness(0, top);
                    }
                }
            }

        }

    }
}
