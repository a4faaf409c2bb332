using System.IO;

namespace Zebra.Sdk.Graphics
{
    /// <summary>
    /// An image that can be scaled and turned into a dithered black-and-white PNG for a printer.
    /// </summary>
    public interface ZebraImageI
    {
        /// <summary>
        /// Width of the image in pixels.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Height of the image in pixels.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Scales the image to the given size.
        /// </summary>
        /// <param name="width">New width in pixels.</param>
        /// <param name="height">New height in pixels.</param>
        /// <returns>False if the size is not positive, else true.</returns>
        bool ScaleImage(int width, int height);

        /// <summary>
        /// Gets the dithered PNG of the image as Base64 text bytes.
        /// </summary>
        /// <returns>Base64 text of the dithered PNG.</returns>
        byte[] GetDitheredB64EncodedPng();

        /// <summary>
        /// Writes the dithered PNG of the image to a stream.
        /// </summary>
        /// <param name="pngDataStream">Stream the PNG is written to.</param>
        void WriteDitheredPng(Stream pngDataStream);
    }
}
