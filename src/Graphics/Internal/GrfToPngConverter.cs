using System;
using System.IO;
using Android.Graphics;

namespace Zebra.Sdk.Graphics.Internal
{
    /**
     * Converter from GRF to PNG used with Android image API.
     */
    class GrfToPngConverter
    {
        /// <summary>
        /// Converts GRF byte array in to an Android PNG byte array.
        /// </summary>
        /// <param name="grfData">GRF data.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <returns>Byte array containing the PNG data.</returns>
        public static byte[] GrfToPng(Stream grfData, int width, int height)
        {
            // Returns null if PNG compression throws, since ImageToByteArray swallows the
            // exception.
            return ImageToByteArray(GetImage(grfData, width, height));
        }

        /// <summary>
        /// Gets the image for the converted GRF.
        /// </summary>
        /// <param name="grfData">GRF data.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <returns>Bitmap containing converted image.</returns>
        private static Bitmap GetImage(Stream grfData, int width, int height)
        {
            // GRF holds 1 bit per pixel, most significant bit first, and bits run on across row
            // ends with no padding. For width 10, row 0 uses byte 0 and the top 2 bits of byte 1,
            // and row 1 starts at bit 2 of byte 1.
            int bitCount = 0;
            Bitmap bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            byte b = (byte)grfData.ReadByte();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    bool bit = GetBit(b, bitCount);
                    bitCount++;
                    if (bitCount > 7)
                    {
                        bitCount = 0;
                        // A byte is read as soon as 8 bits are used, so one byte past the last
                        // pixel may be consumed. At end of stream, ReadByte's -1 casts to 0xFF and
                        // the remaining pixels come out black.
                        b = (byte)grfData.ReadByte();
                    }

                    /* GRF 0 bits = white, 1 bits = black */
                    bitmap.SetPixel(x, y, bit ? global::Android.Graphics.Color.Black : global::Android.Graphics.Color.White);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Converts a bitmap to a byte array.
        /// </summary>
        /// <param name="img">Bitmap to covert into byte array.</param>
        /// <returns>Byte array of bitmap.</returns>
        private static byte[] ImageToByteArray(Bitmap img)
        {
            byte[] imageBytes = null;
            try
            {
                using (MemoryStream convertedStream = new MemoryStream())
                {

                    // PNG is lossless, so the quality argument 100 has no effect.
                    img.Compress(Bitmap.CompressFormat.Png, 100, convertedStream);

                    convertedStream.Flush();
                    imageBytes = convertedStream.ToArray();
                }
            }

            catch (Exception)
            {
            }

            return imageBytes;
        }

        /// <summary>
        /// Gets the bit value.
        /// </summary>
        /// <param name="b">Byte.</param>
        /// <param name="index">Index that defines a bit value.</param>
        /// <returns>True if the bit is set, false if not.</returns>
	    private static Boolean GetBit(byte b, int index)
		{
			// Index 0 is the most significant bit: index 0 gives mask 0x80 and index 7 gives 0x01.
			int mask = 1 << (7 - index);
			return (b & mask) != 0;
		}
    }
}
