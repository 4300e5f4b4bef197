// Stands in for SignaturePad.Forms: this machine has no touch screen, so the strokes come from the setting
// ROAM_SIGNATURE ("x,y x,y;x,y x,y": strokes split by ';', points by spaces) and are drawn with SkiaSharp.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }

    public class ImageConstructionSettings
    {
        public Color? BackgroundColor { get; set; }
    }

    public class SignaturePadView : Xamarin.Forms.View
    {
        private const float Padding = 5;
        private const float StrokeWidth = 2;
        private readonly List<SKPoint[]> _strokes;

        public SignaturePadView()
        {
            _strokes = (Environment.GetEnvironmentVariable("ROAM_SIGNATURE") ?? string.Empty)
                .Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(stroke => stroke.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .Select(point => point.Split(','))
                    .Select(xy => new SKPoint(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)))
                    .ToArray())
                .Where(points => points.Length > 0)
                .ToList();
        }

        /// <summary>
        /// CaptionText and ClearText are only stored and nothing shows them, whereas
        /// SignaturePad.Forms draws a caption and a clear button on the pad.
        /// </summary>
        public string CaptionText { get; set; }

        public string ClearText { get; set; }

        /// <summary>
        /// The strokes cropped to their bounds plus a small padding, or null when nothing is drawn.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, ImageConstructionSettings settings)
        {
            if (_strokes.Count == 0)
            {
                return Task.FromResult<Stream>(null);
            }

            var points = _strokes.SelectMany(stroke => stroke).ToArray();
            var left = points.Min(p => p.X) - Padding;
            var top = points.Min(p => p.Y) - Padding;
            var info = new SKImageInfo((int)Math.Ceiling(points.Max(p => p.X) + Padding - left), (int)Math.Ceiling(points.Max(p => p.Y) + Padding - top));
            // Only BackgroundColor is read from the settings, and stroke color, stroke width and
            // padding are fixed, whereas SignaturePad.Forms lets the settings set them.
            var background = settings?.BackgroundColor ?? Color.Transparent;

            using (var surface = SKSurface.Create(info))
            using (var paint = new SKPaint { Color = SKColors.Black, StrokeWidth = StrokeWidth, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, IsAntialias = true })
            {
                var canvas = surface.Canvas;
                canvas.Clear(new SKColor((byte)(background.R * 255), (byte)(background.G * 255), (byte)(background.B * 255), (byte)(background.A * 255)));
                canvas.Translate(-left, -top);
                foreach (var stroke in _strokes)
                {
                    if (stroke.Length == 1)
                    {
                        canvas.DrawPoint(stroke[0], paint);
                        continue;
                    }

                    using (var path = new SKPath())
                    {
                        path.AddPoly(stroke, false);
                        canvas.DrawPath(path, paint);
                    }
                }

                using (var image = surface.Snapshot())
                using (var data = image.Encode(format == SignatureImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 100))
                {
                    return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
                }
            }
        }
    }
}
