// Stand-in for the FormsVideoLibrary video views (a native video player on the phone): plain
// Xamarin.Forms views holding their bindable properties; nothing plays.
using Xamarin.Forms;

namespace FormsVideoLibrary
{
    /// <summary>
    /// A video player view.
    /// </summary>
    public class VideoPlayer : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer));

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer), true);

        public static readonly BindableProperty AreTransportControlsEnabledProperty =
            BindableProperty.Create(nameof(AreTransportControlsEnabled), typeof(bool), typeof(VideoPlayer), true);

        /// <summary>
        /// The video shown; null shows none.
        /// </summary>
        public VideoSource Source
        {
            get { return (VideoSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Whether the video starts once its source is set.
        /// </summary>
        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }

        /// <summary>
        /// Whether play, pause and seek controls are shown.
        /// </summary>
        public bool AreTransportControlsEnabled
        {
            get { return (bool)GetValue(AreTransportControlsEnabledProperty); }
            set { SetValue(AreTransportControlsEnabledProperty, value); }
        }

        /// <summary>
        /// Stops playing; nothing plays here, so there is nothing to stop.
        /// </summary>
        public void Stop()
        {
        }
    }

    /// <summary>
    /// Where a video comes from.
    /// </summary>
    public abstract class VideoSource
    {
        /// <summary>
        /// A video in a file on the device.
        /// </summary>
        public static VideoSource FromFile(string path)
        {
            return new FileVideoSource(path);
        }
    }

    /// <summary>
    /// A video in a file on the device.
    /// </summary>
    public class FileVideoSource : VideoSource
    {
        public FileVideoSource(string file)
        {
            File = file;
        }

        /// <summary>
        /// The file's path.
        /// </summary>
        public string File { get; }
    }
}
