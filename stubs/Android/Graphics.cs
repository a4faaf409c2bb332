// Stand-in for Android.Graphics: only the members that the SDK calls, handing on to SkiaSharp.
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public static readonly Color Black = new Color(0xFF000000);
        public static readonly Color White = new Color(0xFFFFFFFF);

        internal readonly uint Argb;

        private Color(uint argb)
        {
            Argb = argb;
        }
    }

    public class Bitmap : IDisposable
    {
        public enum Config
        {
            Argb8888,
            Rgb565
        }

        public enum CompressFormat
        {
            Png
        }

        private readonly SKBitmap bitmap;

        internal Bitmap(SKBitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        public int Width => bitmap.Width;
        public int Height => bitmap.Height;

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(config == Config.Rgb565
            ? new SKBitmap(width, height, SKColorType.Rgb565, SKAlphaType.Opaque)
            : new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Premul));

        public static Bitmap CreateScaledBitmap(Bitmap source, int width, int height, bool filter)
        {
            var info = new SKImageInfo(width, height, source.bitmap.ColorType, source.bitmap.AlphaType);
            return new Bitmap(source.bitmap.Resize(info, new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest)));
        }

        /// <summary>Copies ARGB colours into pixels, row after row stride apart.</summary>
        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            // Nothing checks that stride is at least width or that the rectangle lies inside the
            // bitmap, unlike Android, which throws IllegalArgumentException in either case.
            for (int row = 0; row < height; row++)
            {
                for (int column = 0; column < width; column++)
                {
                    pixels[offset + row * stride + column] = (int)(uint)bitmap.GetPixel(x + column, y + row);
                }
            }
        }

        public void SetPixel(int x, int y, Color color) => bitmap.SetPixel(x, y, new SKColor(color.Argb));

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using SKData data = bitmap.Encode(SKEncodedImageFormat.Png, quality);
            if (data == null)
            {
                return false;
            }
            data.SaveTo(stream);
            return true;
        }

        public void Dispose() => bitmap.Dispose();
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the file is missing or holds no image, as on Android.</summary>
        public static Bitmap DecodeFile(string pathName) => Wrap(SKBitmap.Decode(pathName));

        public static Bitmap DecodeStream(Stream stream) => Wrap(SKBitmap.Decode(stream));

        private static Bitmap Wrap(SKBitmap bitmap) => bitmap == null ? null : new Bitmap(bitmap);
    }
}
