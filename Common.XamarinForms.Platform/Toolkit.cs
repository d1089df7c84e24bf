using Xamarin.Forms;

namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// Start-up and device state of the platform library.
    /// </summary>
    public static class Toolkit
    {
        /// <summary>
        /// Width over height of the front camera's video in portrait (3:4); the camera pages pad
        /// their preview to this shape.
        /// </summary>
        public static double VideoExpectedRatio => 3d / 4d;

        /// <summary>
        /// True when the Android entries are drawn in the Material style, which has no platform
        /// margin of its own.
        /// </summary>
        public static bool IsAndroidMaterialStyle { get; set; }

        /// <summary>
        /// How far the device is turned, in degrees (0, 90, 180 or 270), as the platform's
        /// accelerometer last reported it.
        /// </summary>
        public static int AccelerometerDeviceRotation { get; set; }

        /// <summary>
        /// Registers the library's IDefaultHttpClient with DependencyService.
        /// </summary>
        public static void Init()
        {
            DependencyService.Register<IDefaultHttpClient, DefaultHttpClient>();
        }
    }
}
