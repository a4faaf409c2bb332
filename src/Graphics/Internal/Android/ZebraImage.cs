/*
 * Wraps an Android Bitmap, loaded from a bitmap, a file path or a stream, and exposes its size,
 * single pixel rows and in-place scaling. WriteDitheredPng passes the image to
 * DitheredImageProvider and reads the buffer it fills as rows of packed bits. It unpacks those
 * bits into a black-and-white RGB565 bitmap and compresses that bitmap to PNG.
 * GetDitheredB64EncodedPng does this in memory and returns the Base64 text as bytes. ScaleImage
 * replaces the wrapped bitmap, and Dispose releases it.
 */
using Zebra.Sdk.Comm;
using Zebra.Sdk.Graphics.Internal;
using Zebra.Sdk.Graphics.Internal.Android;
using Zebra.Sdk.Graphics.Shared;
using Android.Graphics;
using System.Text;
using IOException = Java.IO.IOException;

namespace Zebra.Sdk.Graphics.Internal.Android
{
    internal class ZebraImage : ZebraImageInternal, ZebraImageI, IDisposable
    {
        private Bitmap image;
        private bool disposedValue = false;
        
        public ZebraImage(Bitmap image)
        {
            if (image is null) { throw new ArgumentException("Image arg cannot be null"); }
            this.image = image;
        }
        public ZebraImage(string imageFilePath)
        {
            if (string.IsNullOrEmpty(imageFilePath))
            {
                throw new ArgumentException("Image path arg cannot be null");
            }

            image = BitmapFactory.DecodeFile(imageFilePath);

            // BitmapFactory returns null when the data cannot be decoded, so a bad file becomes an
            // ArgumentException here.
            if (image is null)
            {
                throw new ArgumentException("Invalid image");
            }
        }

        public ZebraImage(Stream imageStream)
        {
            if (imageStream == null)
            {
                throw new ArgumentException("Image stream arg cannot be null");
            }

            image = BitmapFactory.DecodeStream(imageStream);

            if (image is null)
            {
                throw new ArgumentException("Invalid image");
            }
        }

        public int Height => image.Height;
        public int Width => image.Width;

        public byte[] GetDitheredB64EncodedPng()
        {
            using (var dataStream = new BinaryWriter(new MemoryStream()))
            {
                WriteDitheredPng(dataStream.BaseStream);
                // Base64 text is plain ASCII, so the UTF-8 encoding gives one byte per character.
                return Encoding.UTF8.GetBytes(Convert.ToBase64String((dataStream.BaseStream as MemoryStream).ToArray()));
            }
        }

        public int[] GetRow(int rowIndex)
        {
            // An index at or past the height yields null; negative indexes are not checked and go
            // to GetPixels.
            if (rowIndex >= image.Height)
            {
                return null;
            }

            int width = image.Width;
            int[] pixels = new int[width];
            // Copies one row of ARGB ints, starting at (0, rowIndex), with a stride equal to the
            // width.
            image.GetPixels(pixels, 0, width, 0, rowIndex, width, 1);

            return pixels;

        }

        public bool ScaleImage(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                return false;
            }

            // The filtered, scaled copy replaces the wrapped bitmap, so later Width, Height and
            // GetRow calls use the new size.
            image = Bitmap.CreateScaledBitmap(image, width, height, true);
            return true;
        }

        public void WriteDitheredPng(Stream pngDataStream)
        {
                using (var ditheredBytes = new BinaryWriter(new MemoryStream()))
                {
                    DitheredImageProvider.GetDitheredImage(this, ditheredBytes.BaseStream);

                    // Bytes per packed row, rounded up; a width of 10 gives 1 + 1 = 2.
                    int rowWidthInBytes = Width / 8 + ((Width % 8 != 0) ? 1 : 0);

                    using Bitmap bufferedImage = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Rgb565);

                    RemovePixelPaddingFromRaster(Width, Height, ditheredBytes, bufferedImage, rowWidthInBytes);

                    bufferedImage.Compress(Bitmap.CompressFormat.Png, 100, pngDataStream);
                }
        }

        private void RemovePixelPaddingFromRaster(int width, int height, BinaryWriter ditheredBytes, Bitmap bufferedImage, int rowWidthInBytes)
        {
            byte[] dotMatrixData = (ditheredBytes.BaseStream as MemoryStream).ToArray();
            byte currentByte = 0;

            for (int Y = 0; Y < height; Y++)
            {
                for (int X = 0; X < width; X++)
                {
                    // Bytes per row come from rowWidthInBytes; with width 10, Y=2 and X=9, the
                    // index is 2*2 + 9/8 = 5.
                    currentByte = dotMatrixData[Y * rowWidthInBytes + X / 8];

                    // Bits run from the most significant first, so X%8 = 1 tests mask 1<<6 = 0x40.
                    currentByte = (byte)(((currentByte & 1 << (7 - (X % 8))) != 0) ? 1 : 0);

                    // A cleared bit becomes black and a set bit becomes white.
                    bufferedImage.SetPixel(X, Y, (currentByte == 0) ? global::Android.Graphics.Color.Black : global::Android.Graphics.Color.White);
                }

            }
        }

        /// <summary>
        /// Only the disposing path releases the bitmap, and the flag makes repeated calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (image != null)
                    {
                        image.Dispose();
                        image = null;
                    }
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// This is an explicit interface method, so it is reached only through an IDisposable
        /// reference or a using block.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }
    }
}
