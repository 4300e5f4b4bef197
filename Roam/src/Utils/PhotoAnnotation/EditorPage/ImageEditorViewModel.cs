/*
 * Strokes live in two collections. A press opens a path in _inProgressPaths under its touch id, a
 * release moves it to _completedPaths, and Undo trims _completedPaths from the end. Every change
 * invalidates mainCanvas, whose paint handler sets a fit-to-canvas matrix and calls the same Draw
 * that Render uses on a surface of the photo's size. Touch points pass through the inverse of that
 * matrix, so a stroke lands on the same photo pixels in both. Dispose unhooks the canvas and frees
 * the native paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Roam.Utils.PhotoAnnotation.TouchTracking;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Roam.Utils.PhotoAnnotation.EditorPage
{
    /// <summary>
    /// Draws the photo fitted into mainCanvas and the strokes of the user's fingers over it. Strokes are kept in the
    /// photo's own pixels, so Save draws them onto the photo at its full size.
    /// </summary>
    public class ImageEditorViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Side of one colour swatch; together with ColorSpacing it sizes the picker row in
        /// ColorsWidth.
        /// </summary>
        private const int ColorSize = 40;
        private const int ColorSpacing = 30;

        private readonly SKBitmap _bitmap;
        /// <summary>
        /// Keyed by touch id so several fingers can draw at once. Each path keeps the colour that
        /// was current when it started.
        /// </summary>
        private readonly Dictionary<long, (SKPath Path, SKColor Color)> _inProgressPaths = new Dictionary<long, (SKPath, SKColor)>();
        /// <summary>
        /// Drawn in list order, so later strokes cover earlier ones, and Undo removes the newest.
        /// </summary>
        private readonly List<(SKPath Path, SKColor Color)> _completedPaths = new List<(SKPath, SKColor)>();
        private readonly float _strokeWidth;
        private SKColor _color;

        public readonly SKCanvasView mainCanvas;

        public event PropertyChangedEventHandler PropertyChanged;

        public ImageEditorViewModel(SKBitmap bitmap)
        {
            _bitmap = bitmap;
            // Stroke width scales with the photo: a 4000 × 3000 photo gets 40-pixel strokes, so
            // strokes keep the same size relative to the photo at any resolution.
            _strokeWidth = Math.Max(bitmap.Width, bitmap.Height) / 100f;
            // ColorCollect's initializer has already run here, so the first swatch, red, is the
            // starting colour.
            _color = ToSKColor(ColorCollect[0]);

            mainCanvas = new SKCanvasView();
            mainCanvas.PaintSurface += OnCanvasViewPaintSurface;

            UndoCommand = new Command(Undo);
            // Render draws completed and in-progress strokes alike. ImageEditor.Save then hands
            // the JPEG on and closes the editor.
            SaveCommand = new Command(() => ImageEditor.Instance.Save(Render()));
            // Only strokes started afterwards use the new colour, because each path stores its
            // colour when it is pressed.
            ChangeColorCommand = new Command<Color>(color => _color = ToSKColor(color));
        }

        public ICommand UndoCommand { get; }

        public ICommand SaveCommand { get; }

        public ICommand ChangeColorCommand { get; }

        /// <summary>
        /// The count changes in Released, Undo and Dispose; only the first two raise
        /// PropertyChanged for this property.
        /// </summary>
        public bool HasCompletedPaths => _completedPaths.Count > 0;

        public Thickness UndoButtonMargin { get; } = new Thickness(10, 10, 0, 0);

        public Thickness SaveButtonMargin { get; } = new Thickness(0, 5, 10, 0);

        public Thickness LabelMargin { get; } = new Thickness(0, 10, 0, 0);

        public IList<Color> ColorCollect { get; } = new[] { Color.Red, Color.Yellow, Color.LimeGreen, Color.DodgerBlue, Color.Black };

        /// <summary>
        /// Swatches and the gaps between them, minus the trailing gap: five colours give 5 × (40 +
        /// 30) − 30 = 320.
        /// </summary>
        public double ColorsWidth => ColorCollect.Count * (ColorSize + ColorSpacing) - ColorSpacing;

        /// <summary>
        /// A press starts a stroke for that finger, moves extend it and a release completes it.
        /// </summary>
        public void OnTouchEffectTouchAction(object sender, TouchActionEventArgs args)
        {
            // Converted before the switch so every case works in photo pixels.
            var point = ToBitmapPoint(args.Location);
            switch (args.Type)
            {
                case TouchActionType.Pressed:
                    // A repeated press for an id that still has a stroke is ignored, and the
                    // existing path is kept.
                    if (!_inProgressPaths.ContainsKey(args.Id))
                    {
                        var path = new SKPath();
                        path.MoveTo(point);
                        _inProgressPaths.Add(args.Id, (path, _color));
                        mainCanvas.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Moved:
                    // Moves for ids without a stroke, for example after a cancel, are dropped.
                    if (_inProgressPaths.TryGetValue(args.Id, out var moved))
                    {
                        moved.Path.LineTo(point);
                        mainCanvas.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Released:
                    // Remove with an out value takes the stroke out and returns it in one lookup.
                    if (_inProgressPaths.Remove(args.Id, out var released))
                    {
                        _completedPaths.Add(released);
                        OnPropertyChanged(nameof(HasCompletedPaths));
                        mainCanvas.InvalidateSurface();
                    }
                    break;

                case TouchActionType.Cancelled:
                    if (_inProgressPaths.Remove(args.Id, out var cancelled))
                    {
                        // A cancelled stroke is discarded rather than completed, and its native
                        // path is freed.
                        cancelled.Path.Dispose();
                        mainCanvas.InvalidateSurface();
                    }
                    break;
            }
        }

        public void Dispose()
        {
            // The handler is unhooked first so the canvas cannot paint with the paths disposed
            // below.
            mainCanvas.PaintSurface -= OnCanvasViewPaintSurface;
            foreach (var path in _completedPaths)
            {
                path.Path.Dispose();
            }
            foreach (var path in _inProgressPaths.Values)
            {
                path.Path.Dispose();
            }
            // Clearing after disposal leaves no disposed path to be drawn or undone.
            _completedPaths.Clear();
            _inProgressPaths.Clear();
        }

        private void Undo()
        {
            if (_completedPaths.Count == 0)
            {
                return;
            }
            // The newest path is disposed before removal, since nothing else refers to it.
            _completedPaths[_completedPaths.Count - 1].Path.Dispose();
            _completedPaths.RemoveAt(_completedPaths.Count - 1);
            OnPropertyChanged(nameof(HasCompletedPaths));
            mainCanvas.InvalidateSurface();
        }

        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            var canvas = args.Surface.Canvas;
            // Clearing first paints the margins outside the fitted photo white.
            canvas.Clear(SKColors.White);
            // The matrix maps photo pixels to canvas pixels, so Draw works in photo coordinates on
            // screen just as in Render.
            canvas.SetMatrix(BitmapToCanvas(args.Info.Size));
            Draw(canvas);
        }

        /// <summary>
        /// The photo with all strokes, completed or not, at the photo's size, as JPEG.
        /// </summary>
        private byte[] Render()
        {
            // A surface of exactly the photo's size, with no matrix set, makes Draw produce the
            // photo at full resolution.
            using (var surface = SKSurface.Create(new SKImageInfo(_bitmap.Width, _bitmap.Height)))
            {
                Draw(surface.Canvas);
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
                {
                    return data.ToArray();
                }
            }
        }

        private void Draw(SKCanvas canvas)
        {
            // The photo is drawn at the origin; the canvas matrix alone decides where and how
            // large it appears.
            canvas.DrawBitmap(_bitmap, 0, 0);
            using (var paint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = _strokeWidth, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round, IsAntialias = true })
            {
                foreach (var path in _completedPaths)
                {
                    paint.Color = path.Color;
                    canvas.DrawPath(path.Path, paint);
                }
                // In-progress strokes are drawn after completed ones, so they appear on top.
                foreach (var path in _inProgressPaths.Values)
                {
                    paint.Color = path.Color;
                    canvas.DrawPath(path.Path, paint);
                }
            }
        }

        /// <summary>
        /// Fits the photo into the canvas, centred, keeping its aspect ratio.
        /// </summary>
        private SKMatrix BitmapToCanvas(SKSize canvasSize)
        {
            // Example: a 4000 × 3000 photo on a 1080 × 1920 canvas gives scale min(0.27, 0.64) =
            // 0.27. The photo fills the width and sits (1920 − 810) / 2 = 555 pixels from the top.
            var scale = Math.Min(canvasSize.Width / _bitmap.Width, canvasSize.Height / _bitmap.Height);
            return SKMatrix.CreateScaleTranslation(scale, scale,
                (canvasSize.Width - scale * _bitmap.Width) / 2, (canvasSize.Height - scale * _bitmap.Height) / 2);
        }

        /// <summary>
        /// Touch locations come in device-independent units; the canvas counts pixels.
        /// </summary>
        private SKPoint ToBitmapPoint(Point location)
        {
            var canvasSize = mainCanvas.CanvasSize;
            // mainCanvas.Width is in units and CanvasSize in pixels. On a 360-unit-wide view with
            // a 1080-pixel canvas, x = 100 becomes 300 pixels.
            var pixels = new SKPoint((float)(location.X * canvasSize.Width / mainCanvas.Width), (float)(location.Y * canvasSize.Height / mainCanvas.Height));
            // Inverting the painting matrix maps the pixel back into photo coordinates. For
            // example, canvas (300, 700) under scale 0.27 and top offset 555 gives photo (1111,
            // 537).
            return BitmapToCanvas(canvasSize).Invert().MapPoint(pixels);
        }

        private static SKColor ToSKColor(Color color)
        {
            // Forms colours hold channels from 0 to 1; scaling by 255 and truncating gives bytes,
            // so 1.0 becomes 255.
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
