using System;
using System.IO;
using Android.Graphics;
using Zebra.Sdk.Graphics.Internal;
using Zebra.Sdk.Graphics.Shared;

namespace Zebra.Sdk.Graphics.Internal
{
    /**
     * Converter from PNG to GRF used with Android image API.
     */
    class PngToGrfConverter
    {
        /// <summary>
        /// Converts a PNG stream in to a GRF byte array.
        /// </summary>
        /// <param name="pngData">Stream containing PNG data.</param>
        /// <returns>Byte array containing the GRF data.</returns>
        static public byte[] PngToGrf(Stream pngData)
        {
            // DecodeStream reads from the stream's current position. The bitmap is disposed only
            // after the GRF bytes are copied out.
            using (Bitmap image = BitmapFactory.DecodeStream(pngData))
            {
                using (MemoryStream grfStream = new MemoryStream())
                {
                    NaughtyBitOutputStream nbos = new NaughtyBitOutputStream(grfStream);
                    // The GRF bytes are whatever dithering wrote into grfStream through nbos by
                    // the time this call returns.
                    DitheredImageProvider.GetDitheredImage((ZebraImageInternal)ZebraImageFactory.GetImage(image), nbos);
                    return grfStream.ToArray();
                }
            }
        }

        private static MemoryStream PngStreamToMemoryStream(Stream pngData)
        {
            MemoryStream outputMemoryStream = new MemoryStream();

            int readValue = 0;
            while ((readValue = pngData.ReadByte()) != -1)
            {
                outputMemoryStream.WriteByte((byte)readValue);
            }
            outputMemoryStream.Position = 0;
            return outputMemoryStream;
        }
    }
}
