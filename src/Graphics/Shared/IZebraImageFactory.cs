using System;
using System.IO;

namespace Zebra.Sdk.Graphics.Shared
{
    /// <summary>
    /// Factory for platform-agnostic creation of <see cref="ZebraImageI"/>.
    /// </summary>
    public interface IZebraImageFactory
    {
        /// <summary>
        /// Gets a ZebraImageI from the path to a local image on the phone.
        /// </summary>
        /// <param name="fullPath">String that points to an absolute location on the phone.</param>
        /// <returns>ZebraImageI from the given file path.</returns>
        /// <exception cref="ZebraImageException">when GetImage fails to retrieve the image from the given path.</exception>
        ZebraImageI GetImage(String fullPath);

        /// <summary>
        /// Gets a ZebraImageI from the image byte array.
        /// </summary>
        /// <param name="imageData">byte[] of image data.</param>
        /// <returns>ZebraImageI from the given image data.</returns>
        /// <exception cref="ZebraImageException">when GetImage fails to retrieve the image from the given data.</exception>
        ZebraImageI GetImage(byte[] imageData);

        /// <summary>
        /// Gets a ZebraImageI from the image given as a Stream.
        /// </summary>
        /// <param name="imageData">Stream of image data.</param>
        /// <returns>ZebraImageI from the given image data.</returns>
        /// <exception cref="ZebraImageException">when GetImage fails to retrieve the image from the given data.</exception>
        ZebraImageI GetImage(Stream imageData);
    }
}
