using System;
using System.IO;
using Zebra.Sdk.Graphics;
using Zebra.Sdk.Graphics.Internal.Android;
using Zebra.Sdk.Graphics.Shared;
using Android.Graphics;

namespace Zebra.Sdk.Graphics.Internal
{
    /// <summary>
    /// Factory for platform-agnostic creation of <see cref="ZebraImageI"/>.
    /// </summary>
    class ZebraImageFactoryImpl : IZebraImageFactory
    {
        /// <summary>
        /// Gets a ZebraImageI from the path to a local image on the phone
        /// </summary>
        /// <param name="fullPath">String that points to an absolute location on the phone</param>
        /// <returns>ZebraImageI from the given file path</returns>
        /// <exception cref="ZebraImageException">when GetImage fails to retrieve the image from the given path</exception>
        public ZebraImageI GetImage(String fullPath)
        {
            // Delegates to the public ZebraImageFactory so both entry points build images the same
            // way.
            return ZebraImageFactory.GetImage(fullPath);
        }

        /// <summary>
        ///  Returns a ZebraImageI from the byte array
        /// </summary>
        /// <param name="imageData">byte[] of image data</param>
        /// <returns>ZebraImageI from the given image data</returns>
        /// <exception cref="ZebraImageException">when GetImage fails to retrieve the image from the given data</exception>
        public ZebraImageI GetImage(byte[] imageData)
        {
            // The MemoryStream is disposed when GetImage returns, so the image must read all it
            // needs during construction. A null array makes the MemoryStream constructor throw
            // ArgumentNullException.
            using (MemoryStream inputStream = new MemoryStream(imageData))
            {
                return GetImage(inputStream);
            }
        }

        /// <summary>
        /// Returns a ZebraImageI from the image as a Stream
        /// </summary>
        /// <param name="imageData">Stream of image data</param>
        /// <returns>ZebraImageI from the given image data</returns>
        /// <exception cref="ZebraImageException">when GetImage fails to retrieve the image from the given data</exception>
        public ZebraImageI GetImage(Stream imageData)
        {
            return ZebraImageFactory.GetImage(imageData);
        }
    }
}
