// Stands in for Android.Graphics (Mono.Android): BitmapFactory decoding, Bitmap scaling and compression, with
// SkiaSharp doing the pixel work; and the paint flags of a TextView.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Compress returns true unconditionally here, with no false result for a failed encode, unlike
    /// Android's Compress, which returns false when the bitmap cannot be compressed.
    /// </summary>
    [Flags]
    public enum PaintFlags
    {
        UnderlineText = 8
    }

    public class Bitmap : Java.Lang.Object
    {
        SKBitmap _pixels;

        internal Bitmap(SKBitmap pixels)
        {
            _pixels = pixels;
        }

        public int Width => _pixels.Width;

        public int Height => _pixels.Height;

        /// <summary>
        /// Nearest-neighbour without filtering, smoothed with it.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(src._pixels.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? SKFilterQuality.Medium : SKFilterQuality.None));

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using var image = SKImage.FromBitmap(_pixels);
            using var data = image.Encode(format.Encoded, quality);
            data.SaveTo(stream);
            return true;
        }

        /// <summary>
        /// A second call throws here, since _pixels is already null, unlike Android, where
        /// recycling a bitmap that is already recycled does nothing.
        /// </summary>
        public void Recycle()
        {
            _pixels.Dispose();
            _pixels = null;
        }

        public class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);

            CompressFormat(SKEncodedImageFormat encoded)
            {
                Encoded = encoded;
            }

            internal SKEncodedImageFormat Encoded { get; }
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

        /// <summary>
        /// With InJustDecodeBounds only the size is read into the options, and no bitmap is returned.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            using var stream = new MemoryStream(data, offset, length);
            using var codec = SKCodec.Create(stream);
            // When the data cannot be decoded, opts is left untouched here, whereas Android sets
            // OutWidth and OutHeight to -1.
            if (codec == null)
            {
                return null;
            }
            if (opts != null)
            {
                opts.OutWidth = codec.Info.Width;
                opts.OutHeight = codec.Info.Height;
                if (opts.InJustDecodeBounds)
                {
                    return null;
                }
            }
            return new Bitmap(SKBitmap.Decode(codec));
        }

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }
    }
}
