// Stand-in for the phone's device services that the app asks DependencyService for: files in the
// app's private folder, the locale and device identity, location services, image resizing, the
// base URL of bundled assets, and the camera views' renderers (photos and videos come from folders
// that settings name). Settings are environment variables read when they are used.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Common.XamarinForms.Platform;
using KnowYourCustomer.Stubs;
using Xamarin.Forms;

namespace KnowYourCustomer.Stubs.Platform
{
    /// <summary>
    /// Registers every device service with DependencyService; called by Init.
    /// </summary>
    public static class DeviceServices
    {
        public static void Register()
        {
            DependencyService.Register<IFileHelper, FileHelper>();
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<ILocationTracker, LocationTracker>();
            DependencyService.Register<IImageResizer, ImageResizer>();
            DependencyService.Register<IBaseUrl, BaseUrl>();
            DependencyService.Register<IMyCameraForPhotoHandler, CameraForPhotoHandler>();
            DependencyService.Register<IMyCameraPreviewHandler, CameraPreviewHandler>();
        }

        /// <summary>
        /// What the phone's settings screens were asked to open ("location", "permission",
        /// "space"), in order.
        /// </summary>
        public static List<string> SettingsOpened { get; } = new List<string>();

        internal static string Setting(string name, string defaultValue = null)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }

    /// <summary>
    /// Real files under the app's data folder (KYC_DATA_DIR), one subfolder per folder name.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        public async Task<string> ReadTextAsync(string folder, string file)
        {
            var path = GetFilePath(folder, file);
            return File.Exists(path) ? await Task.Run(() => File.ReadAllText(path)) : null;
        }

        public Task WriteTextAsync(string folder, string file, string text)
        {
            return Replace(GetFilePath(folder, file), x => File.WriteAllText(x, text));
        }

        public async Task<byte[]> ReadAsync(string folder, string file)
        {
            var path = GetFilePath(folder, file);
            return File.Exists(path) ? await Task.Run(() => File.ReadAllBytes(path)) : null;
        }

        public Task WriteAsync(string folder, string file, byte[] bytes)
        {
            return Replace(GetFilePath(folder, file), x => File.WriteAllBytes(x, bytes));
        }

        /// <summary>
        /// Replaces the file whole, as a phone's file system does: a reader meets the old file or the new one.
        /// </summary>
        private static Task Replace(string path, Action<string> write)
        {
            var tmp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            return Task.Run(() =>
            {
                write(tmp);
                File.Move(tmp, path, overwrite: true);
            });
        }

        public Task DeleteAsync(string folder, string file)
        {
            File.Delete(GetFilePath(folder, file));
            return Task.CompletedTask;
        }

        public void DeleteDirectory(string relativePath)
        {
            var path = Path.Combine(AppData.Folder, relativePath ?? string.Empty);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// The file's full path; its folder is created, so the path can be written at once.
        /// </summary>
        public string GetFilePath(string folder, string file)
        {
            var directory = Path.Combine(AppData.Folder, folder ?? string.Empty);
            Directory.CreateDirectory(directory);
            return Path.Combine(directory, file);
        }

        /// <summary>
        /// KYC_FREE_SPACE_MB when set, else the free space of the data folder's drive.
        /// </summary>
        public double GetSpaceSizeInMb()
        {
            var setting = DeviceServices.Setting("KYC_FREE_SPACE_MB");
            if (setting != null)
            {
                return double.Parse(setting, CultureInfo.InvariantCulture);
            }

            Directory.CreateDirectory(AppData.Folder);
            return new DriveInfo(AppData.Folder).AvailableFreeSpace / 1024d / 1024d;
        }

        public void OpenSpaceSetting()
        {
            DeviceServices.SettingsOpened.Add("space");
        }
    }

    /// <summary>
    /// The phone's locale, and its identity from settings: KYC_IMEI, KYC_IMSI and KYC_APP_VERSION.
    /// </summary>
    public class Localize : ILocalize
    {
        private static long _backgroundTaskId;

        /// <summary>
        /// A phone always has a language: a process without one (the invariant culture, as under
        /// LANG=C) reports English.
        /// </summary>
        public CultureInfo GetCurrentCultureInfo()
        {
            return CultureInfo.CurrentUICulture.Name.Length == 0 ? new CultureInfo("en") : CultureInfo.CurrentUICulture;
        }

        /// <summary>
        /// Null sets the system's culture back.
        /// </summary>
        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.CurrentUICulture = ci ?? CultureInfo.InstalledUICulture;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
        }

        public string GetImei()
        {
            return DeviceServices.Setting("KYC_IMEI", "000000000000000");
        }

        public string GetImsi()
        {
            return DeviceServices.Setting("KYC_IMSI", "000000000000000");
        }

        public string GetAppVersion()
        {
            return DeviceServices.Setting("KYC_APP_VERSION", "1.0.0");
        }

        public long StartBackground()
        {
            return Interlocked.Increment(ref _backgroundTaskId);
        }

        public void EndBackground(long taskId)
        {
        }
    }

    /// <summary>
    /// Location services are on unless KYC_LOCATION_OFF is set; opening a settings screen is
    /// recorded.
    /// </summary>
    public class LocationTracker : ILocationTracker
    {
        public bool CheckEnabled()
        {
            return DeviceServices.Setting("KYC_LOCATION_OFF") == null;
        }

        public void OpenLocationSetting()
        {
            DeviceServices.SettingsOpened.Add("location");
        }

        public void OpenAppPermissionSetting()
        {
            DeviceServices.SettingsOpened.Add("permission");
        }
    }

    /// <summary>
    /// Hands the image back as it is: no image codec is on this machine's phone.
    /// </summary>
    public class ImageResizer : IImageResizer
    {
        public Task<byte[]> ResizeAndRotateImage(byte[] data, int max, float targetSize, int rotation)
        {
            return Task.FromResult(data);
        }
    }

    /// <summary>
    /// Bundled html assets and images are looked up in the app's data folder.
    /// </summary>
    public class BaseUrl : IBaseUrl
    {
        public string Get()
        {
            return new Uri(AppData.Folder + Path.DirectorySeparatorChar).AbsoluteUri;
        }
    }

    /// <summary>
    /// The camera view's renderer: a photo taken is the next image of the camera folder
    /// (KYC_CAMERA_DIR), written to the path asked for.
    /// </summary>
    public class CameraForPhotoHandler : IMyCameraForPhotoHandler
    {
        public void PhotoTake(MyCameraForPhoto view, string path, Action done)
        {
            var image = CameraFolder.NextImage();
            if (image != null)
            {
                File.Copy(image, path, true);
                done?.Invoke();
            }
        }

        public void PreviewStart(MyCameraForPhoto view)
        {
        }
    }

    /// <summary>
    /// The video camera view's renderer: recording into a file ends with the next video of the
    /// folder KYC_VIDEO_DIR copied to it; with no folder or no video, nothing is written.
    /// </summary>
    public class CameraPreviewHandler : IMyCameraPreviewHandler
    {
        private static int _next;
        private string _file;

        public void VideoStart(MyCameraPreview view, string file)
        {
            _file = file;
        }

        public void VideoStop(MyCameraPreview view)
        {
            var folder = DeviceServices.Setting("KYC_VIDEO_DIR");
            if (_file == null || folder == null || !Directory.Exists(folder))
            {
                return;
            }

            var videos = Directory.GetFiles(folder, "*.mp4", SearchOption.TopDirectoryOnly);
            Array.Sort(videos, StringComparer.Ordinal);
            if (videos.Length > 0)
            {
                File.Copy(videos[_next++ % videos.Length], _file, true);
            }

            _file = null;
        }
    }
}
