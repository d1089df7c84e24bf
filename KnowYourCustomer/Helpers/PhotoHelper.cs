/*
 * Captures or picks photos, stores them in the file area of the current access code, and later
 * reads them back resized. Take and Pick first need camera and storage permission from
 * PermissionHelper and initialize the media plugin. They then write the rotation-corrected bytes
 * through the platform file helper. ReadAndResize applies the rotation last passed to
 * SetCurrentPhotoRotation, a static value kept across calls. Errors are logged and shown as
 * alerts, so callers get false or null instead of an exception.
 */
using System;
using System.Threading.Tasks;
using KnowYourCustomer.Views.Modal;
using Plugin.FileUploader.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using TALNEVEX.Mobile.Modules;
using Xamarin.Forms;
using Common.XamarinForms.Platform;
using Common.XamarinForms.Toolkit;

namespace KnowYourCustomer.Helpers
{
    public static class PhotoHelper
    {
        /// <summary>
        /// Maximum width or height in pixels for selfie, identity and address photos; MaxSelfie is
        /// also the reference size for the no-resize threshold.
        /// </summary>
        public const int MaxSelfie = 1280;
        public const int MaxId = 2560;
        public const int MaxAddress = 1920;

        // no resize for image <= 800 Kb
        private const int NoResizeSizeSelfie = 800000;

        private static readonly IImageResizer ImageResizer = DependencyService.Get<IImageResizer>();
        private static readonly IFileHelper FileHelper = DependencyService.Get<IFileHelper>();

        private static int _currentPhotoRotation;

        /// <summary>
        /// True only when a photo was captured and written; a refused permission, a missing camera
        /// or a null capture gives false. The stream is read with rotation applied and disposed,
        /// together with the media file, before the bytes are written.
        /// </summary>
        public static async Task<bool> Take(string fileFullName, bool isFront, int max)
        {
            try
            {
                var perResult = await PermissionHelper.CheckPhoto();

                if (perResult ?? false)
                {
                    await CrossMedia.Current.Initialize();

                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await NotifyHelper.TryNotifyErrorNoCamera();
                        return false;
                    }

                    var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        DefaultCamera = isFront ? CameraDevice.Front : CameraDevice.Rear,
                        SaveToAlbum = false,                        
                        CompressionQuality = 92,
                        AllowCropping = false,
                        MaxWidthHeight = max
                    });

                    if (file == null)
                        return false;

                    byte[] bytes;
                    using (file)
                    using (var stream = file.GetStreamWithImageRotatedForExternalStorage())
                    {
                        bytes = stream.ReadToEnd();
                    }
                    await FileHelper.WriteAsync(ModuleHelper.CurrentAccessCodeAsPath, fileFullName, bytes);
                    return true;
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError(e);
                await NotifyHelper.TryNotifyErrorNoCamera();
            }

            return false;
        }

        /// <summary>
        /// Pushes CameraPhotoPage modally instead of using the system camera and returns once the
        /// page is shown, not once a photo is taken; action runs whenever the page raises
        /// FinishEvent.
        /// </summary>
        public static async Task Take(string fileFullName, bool isFront, int max, DocumentUploadModuleModel model,
            INavigation navigation, Action action)
        {
            try
            {
                var perResult = await PermissionHelper.CheckPhoto();

                if (perResult ?? false)
                {
                    await CrossMedia.Current.Initialize();

                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await NotifyHelper.TryNotifyErrorNoCamera();
                        return;
                    }

                    var camera = new CameraPhotoPage(model, fileFullName, isFront, max);
                    camera.FinishEvent += (o, args) =>
                    {
                        action();
                    };
                    await navigation.PushModalAsync(camera);
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError(e);
                await NotifyHelper.TryNotifyErrorNoCamera();
            }
        }

        /// <summary>
        /// Same flow as the first Take but from the photo library; unsupported picking is logged
        /// and shown as the generic error, while exceptions get the no-camera message.
        /// </summary>
        public static async Task<bool> Pick(string fileFullName, int max)
        {
            try
            {
                var perResult = await PermissionHelper.CheckPhoto();

                if (perResult ?? false)
                {
                    await CrossMedia.Current.Initialize();

                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        LogHelper.LogError(new Exception("Photo library not supported"));
                        await NotifyHelper.TryNotifyError();
                        return false;
                    }

                    var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        CompressionQuality = 92,
                        MaxWidthHeight = max
                    });

                    if (file == null)
                        return false;

                    byte[] bytes;
                    using (file)
                    using (var stream = file.GetStreamWithImageRotatedForExternalStorage())
                    {
                        bytes = stream.ReadToEnd();
                    }
                    await FileHelper.WriteAsync(ModuleHelper.CurrentAccessCodeAsPath, fileFullName, bytes);
                    return true;
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError(e);
                await NotifyHelper.TryNotifyErrorNoCamera();
            }

            return false;
        }

        /// <summary>
        /// A minimum free space of zero or less disables the check. Below it, for example 150 MB
        /// free against a 200 MB minimum, the user may open storage settings, but the result is
        /// false either way.
        /// </summary>
        public static async Task<bool> CheckRecord()
        {
            try
            {
                var min = ModuleHelper.CurrentMinSpaceInMbForPhoto;

                if (min > 0 && FileHelper.GetSpaceSizeInMb() < min)
                {
                    if (await NotifyHelper.TryNotifyYesOrNo("MessageErrorSpaceForVideo"
                        , "TextSettings", "Cancel"))
                    {
                        FileHelper.OpenSpaceSetting();
                    }

                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                LogHelper.LogError(e);
                await NotifyHelper.TryNotifyErrorNoCamera();
            }

            return false;
        }

        /// <summary>
        /// Delete failures are only logged, never shown.
        /// </summary>
        public static async Task TryDelete(string filePath)
        {
            try
            {
                await FileHelper.DeleteAsync(ModuleHelper.CurrentAccessCodeAsPath, filePath);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Reads the stored file and resizes it with the target size from GetTargetSize and the
        /// shared rotation; any failure is logged, alerted and returns null.
        /// </summary>
        public static async Task<byte[]> ReadAndResize(string filePath, int max)
        {
            try
            {
                var bytes = await FileHelper.ReadAsync(ModuleHelper.CurrentAccessCodeAsPath, filePath);
                var targetSize = GetTargetSize(max, bytes);
                bytes = await ImageResizer.ResizeAndRotateImage(bytes, max, targetSize, _currentPhotoRotation);
                return bytes;
            }
            catch (Exception e)
            {
                LogHelper.LogError(e);
                await NotifyHelper.TryNotifyError();
            }

            return null;
        }

        public static void SetCurrentPhotoRotation(int rotation)
        {
            _currentPhotoRotation = rotation;
        }

        /// <summary>
        /// Scales the selfie byte threshold by the square of max over MaxSelfie, matching the
        /// growth in pixel area: MaxId gives 2² × 800000 = 3200000 and MaxAddress gives 1.5² ×
        /// 800000 = 1800000. Files at or under the threshold, and a max of 0, give -1; larger files
        /// get the threshold itself.
        /// </summary>
        private static float GetTargetSize(int max, byte[] bytes)
        {
            if (max == 0)
                return -1;

            var sizeThatDontNeedResize = Convert.ToSingle(Math.Pow(1.0 * max / MaxSelfie, 2) * NoResizeSizeSelfie);
            if (bytes.Length <= sizeThatDontNeedResize)
                return -1;

            return sizeThatDontNeedResize;
        }
    }
}
