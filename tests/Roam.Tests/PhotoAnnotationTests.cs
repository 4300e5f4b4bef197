using System;
using System.Linq;
using Roam.Utils.PhotoAnnotation;
using Roam.Utils.PhotoAnnotation.EditorPage;
using Roam.Utils.PhotoAnnotation.TouchTracking;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Roam.Tests
{
    public class PhotoAnnotationTests
    {
        [Fact]
        public void SavedPhotoDiffersWhereDrawnOnly()
        {
            Forms.Init(null, null);
            var app = new Application { MainPage = new ContentPage() };
            SKBitmap original;
            byte[] photo;
            using (var bitmap = new SKBitmap(400, 200))
            {
                for (var x = 0; x < 400; x++)
                {
                    for (var y = 0; y < 200; y++)
                    {
                        bitmap.SetPixel(x, y, new SKColor((byte)(150 + x / 4), 200, (byte)(150 + y / 4)));
                    }
                }
                photo = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 95).ToArray();
                original = SKBitmap.Decode(photo);
            }

            byte[] saved = null;
            ImageEditor.Instance.Open(photo, data => saved = data);
            MessagingCenter.Send(app, "PhotoAnnotationAndroidBackButton");
            Assert.False(ImageEditor.IsOpened);
            Assert.Empty(app.MainPage.Navigation.ModalStack);
            Assert.Null(saved);

            ImageEditor.Instance.Open(photo, data => saved = data);
            Assert.True(ImageEditor.IsOpened);

            // The headless platform lays nothing out: the canvas is given the size of the grid it fills, 200 x 100, so
            // it shows the photo at half size.
            var page = (ContentPage)app.MainPage.Navigation.ModalStack.Last();
            var model = (ImageEditorViewModel)page.BindingContext;
            model.mainCanvas.Layout(new Rectangle(0, 0, 200, 100));
            var touchGrid = (Grid)page.FindByName<Grid>("canvasMainViewHost").Parent;
            var touch = touchGrid.Effects.OfType<TouchEffect>().Single();
            touch.OnTouchAction(touchGrid, new TouchActionEventArgs(1, TouchActionType.Pressed, new Point(20, 50), true));
            touch.OnTouchAction(touchGrid, new TouchActionEventArgs(1, TouchActionType.Moved, new Point(100, 50), true));
            touch.OnTouchAction(touchGrid, new TouchActionEventArgs(1, TouchActionType.Moved, new Point(180, 50), true));
            touch.OnTouchAction(touchGrid, new TouchActionEventArgs(1, TouchActionType.Released, new Point(180, 50), false));

            Assert.True(model.HasCompletedPaths);
            model.ChangeColorCommand.Execute(Color.Black);
            model.SaveCommand.Execute(null);

            Assert.False(ImageEditor.IsOpened);
            using (var result = SKBitmap.Decode(saved))
            {
                Assert.Equal(400, result.Width);
                Assert.Equal(200, result.Height);
                // The stroke runs from (40, 100) to (360, 100) in the photo's pixels, in the first colour, red.
                foreach (var x in new[] { 50, 200, 350 })
                {
                    var drawn = result.GetPixel(x, 100);
                    Assert.True(drawn.Red > 200 && drawn.Green < 60 && drawn.Blue < 60, $"{x}: {drawn}");
                }
                for (var x = 0; x < 400; x += 3)
                {
                    for (var y = 0; y < 200; y += 3)
                    {
                        if (x > 20 && x < 380 && Math.Abs(y - 100) < 20)
                        {
                            continue;
                        }
                        SKColor a = original.GetPixel(x, y), b = result.GetPixel(x, y);
                        Assert.True(Math.Abs(a.Red - b.Red) + Math.Abs(a.Green - b.Green) + Math.Abs(a.Blue - b.Blue) < 20, $"{x},{y}: {a} {b}");
                    }
                }
            }
        }
    }
}
