using System.Threading.Tasks;

namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// Shrinks and turns an image. Supplied by the platform through DependencyService.
    /// </summary>
    public interface IImageResizer
    {
        /// <summary>
        /// Returns the image scaled so its longer side is at most max pixels, compressed towards
        /// targetSize bytes and rotated by rotation degrees.
        /// </summary>
        Task<byte[]> ResizeAndRotateImage(byte[] data, int max, float targetSize, int rotation);
    }
}
