using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// The platform side of MyCameraForPhoto, registered through DependencyService.
    /// </summary>
    public interface IMyCameraForPhotoHandler
    {
        /// <summary>
        /// Takes a picture with the view's camera, writes it to path, then calls done.
        /// </summary>
        void PhotoTake(MyCameraForPhoto view, string path, Action done);

        /// <summary>
        /// Shows the live camera picture again after a photo was taken.
        /// </summary>
        void PreviewStart(MyCameraForPhoto view);
    }

    /// <summary>
    /// A camera preview that takes still photos. The work is done by the registered
    /// IMyCameraForPhotoHandler; without one, PhotoTake and PreviewStart do nothing.
    /// </summary>
    public class MyCameraForPhoto : View
    {
        public static readonly BindableProperty CameraProperty = BindableProperty.Create(
            nameof(Camera), typeof(MyCameraForPhotoOptions), typeof(MyCameraForPhoto), MyCameraForPhotoOptions.Rear);

        public static readonly BindableProperty PhotoHeightProperty = BindableProperty.Create(
            nameof(PhotoHeight), typeof(int), typeof(MyCameraForPhoto), 0);

        public static readonly BindableProperty PhotoWidthProperty = BindableProperty.Create(
            nameof(PhotoWidth), typeof(int), typeof(MyCameraForPhoto), 0);

        public MyCameraForPhotoOptions Camera
        {
            get { return (MyCameraForPhotoOptions)GetValue(CameraProperty); }
            set { SetValue(CameraProperty, value); }
        }

        /// <summary>
        /// The wanted photo height in pixels; 0 leaves the camera's own size.
        /// </summary>
        public int PhotoHeight
        {
            get { return (int)GetValue(PhotoHeightProperty); }
            set { SetValue(PhotoHeightProperty, value); }
        }

        /// <summary>
        /// The wanted photo width in pixels; 0 leaves the camera's own size.
        /// </summary>
        public int PhotoWidth
        {
            get { return (int)GetValue(PhotoWidthProperty); }
            set { SetValue(PhotoWidthProperty, value); }
        }

        /// <summary>
        /// Takes a photo into the file pathAndAction.Key, then runs pathAndAction.Value.
        /// </summary>
        public void PhotoTake(KeyValuePair<string, Action> pathAndAction)
        {
            DependencyService.Get<IMyCameraForPhotoHandler>()?.PhotoTake(this, pathAndAction.Key, pathAndAction.Value);
        }

        public void PreviewStart()
        {
            DependencyService.Get<IMyCameraForPhotoHandler>()?.PreviewStart(this);
        }
    }
}
