using Xamarin.Forms;

namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// The platform side of MyCameraPreview, registered through DependencyService.
    /// </summary>
    public interface IMyCameraPreviewHandler
    {
        /// <summary>
        /// Starts recording the view's camera into file.
        /// </summary>
        void VideoStart(MyCameraPreview view, string file);

        /// <summary>
        /// Stops the recording and finishes its file.
        /// </summary>
        void VideoStop(MyCameraPreview view);
    }

    /// <summary>
    /// A camera preview that records video. The work is done by the registered
    /// IMyCameraPreviewHandler; without one, VideoStart and VideoStop do nothing.
    /// </summary>
    public class MyCameraPreview : View
    {
        public static readonly BindableProperty CameraProperty = BindableProperty.Create(
            nameof(Camera), typeof(MyCameraForPhotoOptions), typeof(MyCameraPreview), MyCameraForPhotoOptions.Rear);

        public static readonly BindableProperty VideoHeightProperty = BindableProperty.Create(
            nameof(VideoHeight), typeof(int), typeof(MyCameraPreview), 0);

        public static readonly BindableProperty VideoWidthProperty = BindableProperty.Create(
            nameof(VideoWidth), typeof(int), typeof(MyCameraPreview), 0);

        public static readonly BindableProperty VideoRateProperty = BindableProperty.Create(
            nameof(VideoRate), typeof(int), typeof(MyCameraPreview), 0);

        public static readonly BindableProperty VideoLimitSecondsProperty = BindableProperty.Create(
            nameof(VideoLimitSeconds), typeof(int), typeof(MyCameraPreview), 0);

        public MyCameraForPhotoOptions Camera
        {
            get { return (MyCameraForPhotoOptions)GetValue(CameraProperty); }
            set { SetValue(CameraProperty, value); }
        }

        /// <summary>
        /// The wanted video height in pixels; 0 leaves the camera's own size.
        /// </summary>
        public int VideoHeight
        {
            get { return (int)GetValue(VideoHeightProperty); }
            set { SetValue(VideoHeightProperty, value); }
        }

        /// <summary>
        /// The wanted video width in pixels; 0 leaves the camera's own size.
        /// </summary>
        public int VideoWidth
        {
            get { return (int)GetValue(VideoWidthProperty); }
            set { SetValue(VideoWidthProperty, value); }
        }

        /// <summary>
        /// The recording rate of the module's video config; 0 leaves the camera's own.
        /// </summary>
        public int VideoRate
        {
            get { return (int)GetValue(VideoRateProperty); }
            set { SetValue(VideoRateProperty, value); }
        }

        /// <summary>
        /// The longest recording in seconds; 0 means no limit.
        /// </summary>
        public int VideoLimitSeconds
        {
            get { return (int)GetValue(VideoLimitSecondsProperty); }
            set { SetValue(VideoLimitSecondsProperty, value); }
        }

        public void VideoStart(string file)
        {
            DependencyService.Get<IMyCameraPreviewHandler>()?.VideoStart(this, file);
        }

        public void VideoStop()
        {
            DependencyService.Get<IMyCameraPreviewHandler>()?.VideoStop(this);
        }
    }
}
