/*
 * Checks the photo annotation flow end to end in its own process. A generated gradient photo is
 * named in ROAM_PHOTO and attached to a new F_INSPECT record. It is then opened from its preview
 * in the editor, closed once with the back button, and then stroked and saved. The repository's
 * bytes for the attachment's FileId are read before and after each editor visit. After the save,
 * the test compares those bytes with the preview image's stream and decodes them, requiring red
 * along the stroke and near-original colour everywhere else.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Roam.Data;
using Roam.Droid;
using Roam.Font;
using Roam.Services;
using Roam.Utils.PhotoAnnotation;
using Roam.Utils.PhotoAnnotation.EditorPage;
using Roam.Utils.PhotoAnnotation.TouchTracking;
using Roam.View.Pages;
using Roam.View.Pages.Fields.Attachments;
using Roam.View.Pages.NewTask;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Roam.Tests
{
    /// <summary>
    /// A photo added to a new record's attachments is opened from its preview in the annotation editor, drawn on and
    /// saved back into the attachment; the back button closes the editor without saving.
    /// </summary>
    public class PhotoAnnotationTests : AppTest
    {
        [Fact]
        public void AttachedPhotoIsAnnotatedWhereDrawnOnly() => InOwnProcess(async () =>
        {
            // Each run writes its own uniquely named file, so the path cannot clash with another
            // process's photo.
            var photo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            using (var bitmap = new SKBitmap(400, 200))
            {
                for (var x = 0; x < 400; x++)
                {
                    for (var y = 0; y < 200; y++)
                    {
                        // Red runs from 150 to 249 across x (150 + 399 / 4), blue from 150 to 199
                        // down y, and green stays at 200. Any pixel with green under 60 can
                        // therefore only come from drawing.
                        bitmap.SetPixel(x, y, new SKColor((byte)(150 + x / 4), 200, (byte)(150 + y / 4)));
                    }
                }
                // JPEG at quality 95 is lossy, so decoded pixels can drift slightly; the final
                // comparison's tolerance of 20 allows for that.
                File.WriteAllBytes(photo, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 95).ToArray());
            }
            // Set before the app starts so the photo taken below comes from this file. The check
            // after the back press compares the stored bytes with this file byte for byte.
            Environment.SetEnvironmentVariable("ROAM_PHOTO", photo);

            var server = StartServer();
            var activity = (MainActivity)await StartLoggedIn(server);
            var form = await OpenNewForm("F_INSPECT");
            // Single() fails the test unless the form has exactly one attachments field.
            var photos = OnMain(() => form.Model.Sections.SelectMany(s => s.Fields).OfType<AttachmentsFieldModel>().Single());
            await Run(photos.TakePhotoCommand);
            var attachment = OnMain(() => photos.Attachments.Single());
            var repository = App.IocContainer.Resolve<IRepository>();
            // Decoded from the stored bytes, so the final comparison is between two decodes of the
            // saved data.
            var original = SKBitmap.Decode(repository.LoadPhotoData(attachment.FileId, false));

            await Run(photos.AttachmentSelectedCommand, attachment);
            var preview = (ContentPage)ShownPage();
            Assert.Equal(attachment.FileName, preview.Title);
            var edit = OnMain(() => FindCommand(preview, Icons.Edit));
            // The preview's image is kept so the test can check that its Source changes after a
            // save.
            var image = OnMain(() => ((StackLayout)preview.Content).Children.OfType<Image>().Single());
            var unedited = OnMain(() => image.Source);

            var backSent = false;
            // Subscribed before the editor opens; the flag is asserted straight after the back
            // press, so the message must be sent during that call.
            MessagingCenter.Subscribe<Application>(this, "PhotoAnnotationAndroidBackButton", sender => backSent = true);
            OnMain(() => { edit.Execute(null); return 0; });
            await WaitForPage<ImageEditorPage>();
            // With the editor open, back must close it (IsOpened false) and return to the preview
            // without saving anything.
            OnMain(() => { activity.OnBackPressed(); return 0; });
            Assert.True(backSent);
            Assert.False(ImageEditor.IsOpened);
            await WaitFor(() => ShownPage() == preview, "the preview after back");
            // Unchanged bytes show that the back press discarded the editor session.
            Assert.Equal(repository.LoadPhotoData(attachment.FileId, false), File.ReadAllBytes(photo));

            OnMain(() => { edit.Execute(null); return 0; });
            var editor = await WaitForPage<ImageEditorPage>();
            OnMain(() =>
            {
                // The headless platform lays nothing out: the canvas is given the size of the grid it fills, 200 x
                // 100, so it shows the photo at half size and the stroke runs from (40, 100) to (360, 100) in it.
                var model = (ImageEditorViewModel)editor.BindingContext;
                model.mainCanvas.Layout(new Rectangle(0, 0, 200, 100));
                // The touch effect sits on the grid around canvasMainViewHost, so touch points are
                // in that grid's 200 x 100 space; at half scale, 20 maps to 40 and 180 to 360 in
                // the photo.
                var touchGrid = (Grid)editor.FindByName<Grid>("canvasMainViewHost").Parent;
                var touch = touchGrid.Effects.OfType<TouchEffect>().Single();
                // Every event carries id 1, so press, moves and release form one stroke.
                touch.OnTouchAction(touchGrid, new TouchActionEventArgs(1, TouchActionType.Pressed, new Point(20, 50), true));
                touch.OnTouchAction(touchGrid, new TouchActionEventArgs(1, TouchActionType.Moved, new Point(100, 50), true));
                touch.OnTouchAction(touchGrid, new TouchActionEventArgs(1, TouchActionType.Moved, new Point(180, 50), true));
                touch.OnTouchAction(touchGrid, new TouchActionEventArgs(1, TouchActionType.Released, new Point(180, 50), false));
                // Saving happens in the same main-thread call, after the release has ended the
                // stroke.
                model.SaveCommand.Execute(null);
                return 0;
            });
            await WaitFor(() => ShownPage() == preview, "the preview after saving");

            var stored = repository.LoadPhotoData(attachment.FileId, false);
            var shown = OnMain(() => image.Source);
            // A new Source object shows the preview was refreshed after the save.
            Assert.NotSame(unedited, shown);
            using (var stream = await ((StreamImageSource)shown).Stream(CancellationToken.None))
            using (var copy = new MemoryStream())
            {
                await stream.CopyToAsync(copy);
                // The preview's stream must hold exactly the bytes stored in the repository.
                Assert.Equal(stored, copy.ToArray());
            }
            using (var result = SKBitmap.Decode(stored))
            {
                // The saved image keeps the photo's full 400 x 200 size, not the canvas's half
                // size.
                Assert.Equal((400, 200), (result.Width, result.Height));
                // x values 50, 200 and 350 all lie on the stroke from 40 to 360 at y 100.
                foreach (var x in new[] { 50, 200, 350 })
                {
                    var drawn = result.GetPixel(x, 100);
                    Assert.True(drawn.Red > 200 && drawn.Green < 60 && drawn.Blue < 60, $"{x}: {drawn}");
                }
                for (var x = 0; x < 400; x += 3)
                {
                    for (var y = 0; y < 200; y += 3)
                    {
                        // Skips a band around the stroke, x 21 to 379 and y 81 to 119, which is
                        // wider than the stroke to leave room for the pen's width.
                        if (x > 20 && x < 380 && Math.Abs(y - 100) < 20)
                        {
                            continue;
                        }
                        SKColor a = original.GetPixel(x, y), b = result.GetPixel(x, y);
                        // Sampling every third pixel, the summed channel difference must stay
                        // under 20, showing that nothing was drawn outside the band.
                        Assert.True(Math.Abs(a.Red - b.Red) + Math.Abs(a.Green - b.Green) + Math.Abs(a.Blue - b.Blue) < 20, $"{x},{y}: {a} {b}");
                    }
                }
            }
        });
    }
}
