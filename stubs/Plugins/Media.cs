// Stand-in for the Xam.Plugin.Media plug-in (the phone's camera and gallery): each photo taken or
// picked is the next image of the camera folder (KYC_CAMERA_DIR, see CameraFolder); with no folder
// or no image in it, there is no camera and a capture comes back null, as a cancelled one does.
using System;
using System.IO;
using System.Threading.Tasks;
using KnowYourCustomer.Stubs;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    /// <summary>
    /// Entry point of the media plug-in.
    /// </summary>
    public static class CrossMedia
    {
        /// <summary>
        /// The one media service.
        /// </summary>
        public static IMedia Current { get; } = new FolderMedia();
    }

    /// <summary>
    /// Camera and gallery over the camera folder.
    /// </summary>
    internal class FolderMedia : IMedia
    {
        public bool IsCameraAvailable => CameraFolder.HasImages;

        public bool IsTakePhotoSupported => CameraFolder.HasImages;

        public bool IsPickPhotoSupported => CameraFolder.HasImages;

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(Next());
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Task.FromResult(Next());
        }

        private static MediaFile Next()
        {
            var path = CameraFolder.NextImage();
            return path == null ? null : new MediaFile(path);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// The phone's camera and photo gallery.
    /// </summary>
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        Task<bool> Initialize();

        /// <summary>
        /// The photo taken, or null when the capture was cancelled.
        /// </summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        /// <summary>
        /// The photo picked, or null when the pick was cancelled.
        /// </summary>
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    /// <summary>
    /// Which camera a capture starts with.
    /// </summary>
    public enum CameraDevice
    {
        Rear,
        Front
    }

    /// <summary>
    /// Options of a capture; the stand-in takes them and ignores them.
    /// </summary>
    public class StoreCameraMediaOptions
    {
        public CameraDevice DefaultCamera { get; set; }

        public bool SaveToAlbum { get; set; }

        public int CompressionQuality { get; set; } = 100;

        public bool? AllowCropping { get; set; }

        public int? MaxWidthHeight { get; set; }
    }

    /// <summary>
    /// Options of a gallery pick; the stand-in takes them and ignores them.
    /// </summary>
    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;

        public int? MaxWidthHeight { get; set; }
    }

    /// <summary>
    /// A photo taken or picked: an image file on disk.
    /// </summary>
    public class MediaFile : IDisposable
    {
        private readonly string _path;

        public MediaFile(string path)
        {
            _path = path;
        }

        /// <summary>
        /// The image's bytes, read into memory (the stand-in does no rotation).
        /// </summary>
        public Stream GetStreamWithImageRotatedForExternalStorage()
        {
            return new MemoryStream(File.ReadAllBytes(_path));
        }

        public void Dispose()
        {
        }
    }
}
