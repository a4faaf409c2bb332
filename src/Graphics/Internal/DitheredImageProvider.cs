using System;
using System.IO;

namespace Zebra.Sdk.Graphics.Internal
{
    /// <summary>
    /// Turns an image into 1 bit a pixel by Floyd-Steinberg error diffusion.
    /// </summary>
    internal static class DitheredImageProvider
    {
        /// <summary>
        /// Writes the dithered image row by row, ceil(width / 8) bytes a row, most significant bit
        /// first, a set bit for white and a cleared bit for black. The pad bits past the last
        /// column are white, so they print nothing.
        /// </summary>
        /// <param name="image">Image to dither.</param>
        /// <param name="output">Stream the packed rows are written to.</param>
        public static void GetDitheredImage(ZebraImageInternal image, Stream output)
        {
            int width = image.Width;
            int height = image.Height;
            int rowWidthInBytes = (width + 7) / 8;
            float[] currentRow = ToGray(image.GetRow(0), width);
            for (int y = 0; y < height; y++)
            {
                float[] nextRow = y + 1 < height ? ToGray(image.GetRow(y + 1), width) : new float[width];
                byte[] packedRow = new byte[rowWidthInBytes];
                packedRow[rowWidthInBytes - 1] = (byte)(0xFF >> (((width - 1) % 8) + 1));
                for (int x = 0; x < width; x++)
                {
                    float oldValue = currentRow[x];
                    float newValue = oldValue < 128 ? 0 : 255;
                    if (newValue != 0)
                    {
                        packedRow[x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                    float error = oldValue - newValue;
                    if (x + 1 < width)
                    {
                        currentRow[x + 1] += error * 7 / 16;
                        nextRow[x + 1] += error * 1 / 16;
                    }
                    if (x > 0)
                    {
                        nextRow[x - 1] += error * 3 / 16;
                    }
                    nextRow[x] += error * 5 / 16;
                }
                output.Write(packedRow, 0, packedRow.Length);
                currentRow = nextRow;
            }
            output.Flush();
        }

        private static float[] ToGray(int[] argbRow, int width)
        {
            float[] gray = new float[width];
            for (int x = 0; x < width; x++)
            {
                int pixel = argbRow[x];
                float alpha = ((pixel >> 24) & 0xFF) / 255f;
                float luminance = 0.299f * ((pixel >> 16) & 0xFF) + 0.587f * ((pixel >> 8) & 0xFF) + 0.114f * (pixel & 0xFF);
                // Transparent parts are laid on white paper.
                gray[x] = luminance * alpha + 255 * (1 - alpha);
            }
            return gray;
        }
    }
}
