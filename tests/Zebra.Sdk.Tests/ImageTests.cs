/*
 * Tests of the image factory and the PNG/GRF converters, using bitmaps drawn pixel by pixel and a
 * decoder that turns any PNG back into a grid of black flags. Images are checked for size from
 * each kind of source, for rejection of null or non-image input, and for scaling and dithering to
 * black and white. A GRF round trip is also checked byte by byte.
 */
using Android.Graphics;
using Zebra.Sdk.Graphics;
using Zebra.Sdk.Graphics.Internal;
using SharedFactory = Zebra.Sdk.Graphics.Shared.ZebraImageFactory;

namespace Zebra.Sdk.Tests
{
    public class ImageTests
    {
        /// <summary>A bitmap black where isBlack says so and white elsewhere.</summary>
        private static Bitmap Draw(int width, int height, Func<int, int, bool> isBlack)
        {
            Bitmap bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    bitmap.SetPixel(x, y, isBlack(x, y) ? Color.Black : Color.White);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Encodes the bitmap as a PNG in memory, so tests can feed the same picture to the byte,
        /// stream and file overloads.
        /// </summary>
        private static byte[] Png(Bitmap bitmap)
        {
            using var stream = new MemoryStream();
            bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
            return stream.ToArray();
        }

        /// <summary>True for each black pixel of a PNG, row after row.</summary>
        private static bool[,] BlackPixels(byte[] png)
        {
            Bitmap bitmap = BitmapFactory.DecodeStream(new MemoryStream(png));
            var black = new bool[bitmap.Height, bitmap.Width];
            var row = new int[bitmap.Width];
            for (int y = 0; y < bitmap.Height; y++)
            {
                // Reads one row of ARGB ints at a time into the reused row buffer.
                bitmap.GetPixels(row, 0, bitmap.Width, 0, y, bitmap.Width, 1);
                for (int x = 0; x < bitmap.Width; x++)
                {
                    // Masking with 0xFFFFFF drops the alpha byte, so only pixels whose red, green
                    // and blue are all zero count as black.
                    black[y, x] = (row[x] & 0xFFFFFF) == 0;
                }
            }
            return black;
        }

        [Fact]
        public void ImageIsMadeFromEachSource()
        {
            Bitmap bitmap = Draw(30, 20, (x, y) => x < y);
            byte[] png = Png(bitmap);
            // A temporary file holds the PNG for the path overloads, and the finally block deletes
            // it even if an assert fails.
            string path = System.IO.Path.GetTempFileName();
            File.WriteAllBytes(path, png);
            try
            {
                // Six sources: the Android factory from a bitmap, a path and a stream, and the
                // shared factory from a path, a byte array and a stream.
                ZebraImageI[] images =
                {
                    ZebraImageFactory.GetImage(bitmap),
                    ZebraImageFactory.GetImage(path),
                    ZebraImageFactory.GetImage(new MemoryStream(png)),
                    SharedFactory.Current.GetImage(path),
                    SharedFactory.Current.GetImage(png),
                    SharedFactory.Current.GetImage(new MemoryStream(png)),
                };
                // Comparing tuples checks width and height in one assert for every image.
                Assert.All(images, image => Assert.Equal((30, 20), (image.Width, image.Height)));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void NullOrNoImageGivesArgumentException()
        {
            string path = System.IO.Path.GetTempFileName();
            File.WriteAllText(path, "not an image");
            try
            {
                Assert.Throws<ArgumentException>(() => ZebraImageFactory.GetImage((Bitmap)null));
                Assert.Throws<ArgumentException>(() => ZebraImageFactory.GetImage((string)null));
                Assert.Throws<ArgumentException>(() => ZebraImageFactory.GetImage((Stream)null));
                // ThrowsAny accepts ArgumentException or any type derived from it, whereas Throws
                // requires exactly ArgumentException.
                Assert.ThrowsAny<ArgumentException>(() => SharedFactory.Current.GetImage((byte[])null));
                // The file exists but holds text, and the next line gives a path that does not
                // exist, so both unreadable and missing files must end in ArgumentException.
                Assert.Throws<ArgumentException>(() => ZebraImageFactory.GetImage(path));
                Assert.Throws<ArgumentException>(() => ZebraImageFactory.GetImage(path + ".missing"));
                Assert.Throws<ArgumentException>(() => SharedFactory.Current.GetImage(new byte[] { 1, 2, 3, 4 }));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ScaledImageDithersToBlackAndWhitePng()
        {
            ZebraImageI image = ZebraImageFactory.GetImage(Draw(20, 10, (x, y) => x < 10));

            // A zero width makes ScaleImage return false, while a valid size returns true and
            // changes Width and Height.
            Assert.False(image.ScaleImage(0, 10));
            Assert.True(image.ScaleImage(40, 20));
            Assert.Equal((40, 20), (image.Width, image.Height));
            var png = new MemoryStream();
            image.WriteDitheredPng(png);

            bool[,] black = BlackPixels(png.ToArray());
            // BlackPixels indexes by row and then column, so a 40 by 20 image gives dimensions
            // (20, 40).
            Assert.Equal((20, 40), (black.GetLength(0), black.GetLength(1)));
            for (int y = 0; y < 20; y++)
            {
                // The dark left half of the original 20 columns doubles to columns 0 to 19 out of
                // 40, so columns 0 and 15 must be black and columns 25 and 39 must be white on
                // every row.
                Assert.True(black[y, 0] && black[y, 15], "dark half at row " + y);
                Assert.False(black[y, 25] || black[y, 39], "light half at row " + y);
            }
            // Decoding the Base64 text must give exactly the bytes that WriteDitheredPng wrote.
            Assert.Equal(png.ToArray(), Convert.FromBase64String(System.Text.Encoding.ASCII.GetString(image.GetDitheredB64EncodedPng())));
        }

        [Fact]
        public void DitheringSpreadsGreyOverBothColours()
        {
            // A 2 by 2 checkerboard scaled down with filtering is an even grey.
            ZebraImageI image = ZebraImageFactory.GetImage(Draw(32, 32, (x, y) => (x + y) % 2 == 0));
            image.ScaleImage(16, 16);
            var png = new MemoryStream();
            image.WriteDitheredPng(png);

            // 16 by 16 gives 256 pixels, and the range 64 to 192 requires between a quarter and
            // three quarters of them to be black.
            int blackCount = BlackPixels(png.ToArray()).Cast<bool>().Count(b => b);
            Assert.InRange(blackCount, 256 / 4, 256 * 3 / 4);
        }

        [Fact]
        public void PngTurnsIntoGrfAndBack()
        {
            // 16 wide: the left byte of each row is black, the right white, but row 1 is all black.
            byte[] png = Png(Draw(16, 3, (x, y) => x < 8 || y == 1));

            byte[] grf = PngToGrfConverter.PngToGrf(new MemoryStream(png));

            // Two bytes per row, with set bits for black: row 0 gives FF 00, the all-black row 1
            // gives FF FF, and row 2 gives FF 00.
            Assert.Equal(new byte[] { 0xFF, 0x00, 0xFF, 0xFF, 0xFF, 0x00 }, grf);
            byte[] back = GrfToPngConverter.GrfToPng(new MemoryStream(grf), 16, 3);
            // Converting back to a PNG of the same size must give the same black pixels as the
            // source.
            Assert.Equal(BlackPixels(png), BlackPixels(back));

            // 11 wide: the 5 pad bits of each row's second byte are white, so they are 0 in the GRF.
            byte[] narrow = Png(Draw(11, 2, (x, y) => x < 5));
            // Each row needs two bytes: five black pixels then three white give 11111000, which is
            // 0xF8, and the second byte holds three white pixels and five pad bits, which is 0x00.
            Assert.Equal(new byte[] { 0xF8, 0x00, 0xF8, 0x00 }, PngToGrfConverter.PngToGrf(new MemoryStream(narrow)));
        }
    }
}
