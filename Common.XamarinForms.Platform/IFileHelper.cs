using System.Threading.Tasks;

namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// Files of the app's private data folder, addressed by a sub folder and a file name.
    /// Supplied by the platform through DependencyService.
    /// </summary>
    public interface IFileHelper
    {
        Task<string> ReadTextAsync(string folder, string file);

        Task WriteTextAsync(string folder, string file, string text);

        Task<byte[]> ReadAsync(string folder, string file);

        Task WriteAsync(string folder, string file, byte[] bytes);

        Task DeleteAsync(string folder, string file);

        /// <summary>
        /// Deletes a folder of the data folder with everything in it.
        /// </summary>
        void DeleteDirectory(string relativePath);

        /// <summary>
        /// The full path of a file of the data folder, whether it exists or not.
        /// </summary>
        string GetFilePath(string folder, string file);

        /// <summary>
        /// The free space of the data folder's drive, in megabytes.
        /// </summary>
        double GetSpaceSizeInMb();

        /// <summary>
        /// Opens the device's storage settings.
        /// </summary>
        void OpenSpaceSetting();
    }
}
