// Stand-in for what the phone's camera sees and its photo gallery holds: the image files of a
// folder that the KYC_CAMERA_DIR environment variable names. Used by the Plugin.Media stand-in and
// open to the platform stand-in's camera view, so both hand out the same cycle of images.
using System;
using System.IO;
using System.Linq;

namespace KnowYourCustomer.Stubs
{
    /// <summary>
    /// Hands out the image files of the camera folder one after another, sorted by name, cycling.
    /// The folder is read at each call.
    /// </summary>
    public static class CameraFolder
    {
        /// <summary>
        /// The environment variable that names the camera folder.
        /// </summary>
        public const string FolderVariable = "KYC_CAMERA_DIR";

        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

        private static readonly object Lock = new object();

        private static int _next;

        /// <summary>
        /// True when the folder is set and holds at least one image.
        /// </summary>
        public static bool HasImages => Images().Length > 0;

        /// <summary>
        /// The full path of the next image, or null when there is none.
        /// </summary>
        public static string NextImage()
        {
            var images = Images();

            if (images.Length == 0)
                return null;

            lock (Lock)
            {
                return images[_next++ % images.Length];
            }
        }

        private static string[] Images()
        {
            var folder = Environment.GetEnvironmentVariable(FolderVariable);

            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return new string[0];

            return Directory.GetFiles(folder)
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal)
                .ToArray();
        }
    }
}
