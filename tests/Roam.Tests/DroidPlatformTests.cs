/*
 * Calls the Android head's platform classes directly, without starting the app: the secure value
 * store, encrypted file saving, image resizing, database connections, locale lookup, local
 * notifications and effect registration. The static constructor sets ROAM_APPDATA to a new
 * temporary folder before the first test of the class runs, unless the variable is already set.
 * Tests that write files use Guid-based names and remove what they create, and tests that change
 * the current culture restore it in a finally block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Graphics;
using Roam.Droid;
using Roam.Droid.Notifications;
using Roam.Notifications;
using SkiaSharp;
using Xamarin.Essentials;
using Xunit;

namespace Roam.Tests
{
    /// <summary>
    /// The Android head's platform classes on the Android stand-in, in an app data folder of their own
    /// unless ROAM_APPDATA names one.
    /// </summary>
    public class DroidPlatformTests
    {
        /// <summary>
        /// A static constructor runs once, before the class is first used, so the variable is set
        /// before any test builds a platform class.
        /// </summary>
        static DroidPlatformTests()
        {
            if (Environment.GetEnvironmentVariable("ROAM_APPDATA") == null)
            {
                Environment.SetEnvironmentVariable("ROAM_APPDATA", Path.Combine(Path.GetTempPath(), "roam-droid-" + Guid.NewGuid()));
            }
        }

        [Fact]
        public void SecureValuesAreKeptInTheStoreFile()
        {
            // A Guid key keeps this test's entry apart from entries left by other runs.
            var key = "droid-test-" + Guid.NewGuid();
            new FileUtils_Android().SetSecureValue(key, "name:secret");

            // Reading through a fresh instance shows the value was stored, not just kept in the
            // writing instance.
            var reopened = new FileUtils_Android();
            Assert.Equal("name:secret", reopened.GetSecureValue(key));

            reopened.RemoveSecureValue(key);
            // The removal is checked through yet another instance, so it too must have been
            // stored.
            Assert.Null(new FileUtils_Android().GetSecureValue(key));
        }

        [Fact]
        public void FilesAreSavedEncryptedAndReadBack()
        {
            var fileUtils = new FileUtils_Android();
            var encryption = new EncryptionService_Android();
            var folder = "droid-test-" + Guid.NewGuid();
            var data = Encoding.UTF8.GetBytes("field data");
            try
            {
                fileUtils.SaveFile(folder + "/data.bin", data, encryption);
                // The bytes on disk must differ from the plain bytes, showing SaveFile encrypted
                // them; LoadFileData with the same service must give the original back.
                Assert.NotEqual(data, File.ReadAllBytes(fileUtils.FilePath(folder + "/data.bin")));
                Assert.Equal(data, fileUtils.LoadFileData(folder + "/data.bin", encryption));

                // A text file that does not exist reads as null.
                Assert.Null(fileUtils.GetTextFileContents(folder + "/settings.json"));
                fileUtils.ReplaceTextFileContents(folder + "/settings.json", "{\"ServerUrl\":\"a\"}");
                // The second write must replace the first: the file then reads exactly "{}".
                fileUtils.ReplaceTextFileContents(folder + "/settings.json", "{}");
                Assert.Equal("{}", fileUtils.GetTextFileContents(folder + "/settings.json"));
            }
            finally
            {
                // Recursive delete removes the folder and both files, even when an assertion
                // failed.
                Directory.Delete(fileUtils.FilePath(folder), true);
            }
        }

        [Fact]
        public void ImagesAreScaledToJpeg()
        {
            using var bitmap = new SKBitmap(400, 300);
            var png = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray();

            // A blank 400 x 300 PNG scaled by 2 should come out 200 x 150, and as JPEG.
            var scaled = new FileUtils_Android().ResizeImage(png, 2);

            // InJustDecodeBounds makes the decoder fill only OutWidth and OutHeight, without
            // building a bitmap.
            var bounds = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeByteArray(scaled, 0, scaled.Length, bounds);
            Assert.Equal((200, 150), (bounds.OutWidth, bounds.OutHeight));
            Assert.Equal(SKEncodedImageFormat.Jpeg, SKCodec.Create(new MemoryStream(scaled)).EncodedFormat);
        }

        [Fact]
        public void ConnectionsOpenTheDatabaseFileAndAcceptDoubleQuotedLiterals()
        {
            var sqlite = new SQLite_Android();
            using var first = sqlite.GetConnection();
            using var second = sqlite.GetConnection();

            // Each call opens a new connection, both on roam.db3 in the app data folder.
            Assert.NotSame(first, second);
            Assert.Equal(System.IO.Path.Combine(FileSystem.AppDataDirectory, "roam.db3"), first.DatabasePath);
            // With double-quoted literals allowed, "text" names no column, so SQLite reads it as
            // the string text.
            Assert.Equal("text", first.ExecuteScalar<string>("SELECT \"text\""));
        }

        [Fact]
        public void LocaleGivesCultureAndRegion()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
                // pt-BR gives its own culture name and region BR.
                Assert.Equal("pt-BR", new Localize_Android().GetCurrentCultureInfo().Name);
                Assert.Equal("BR", new Localize_Android().GetCurrentRegionInfo().Name);

                CultureInfo.CurrentCulture = new CultureInfo("fr");
                // The neutral culture fr names no region; AU is the region the app is expected to
                // give then.
                Assert.Equal("AU", new Localize_Android().GetCurrentRegionInfo().Name);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LocalNotificationIsShownWithItsData()
        {
            // Random.Next excludes its upper bound, so the id is from 1000 to int.MaxValue - 1,
            // unlikely to meet another active notification.
            var id = new Random().Next(1000, int.MaxValue);
            new LocalNotificationService().Show("Upload", "A record failed validation", id, new ExtraNotificationData { IsOfflineValidationError = true });

            var manager = (NotificationManager)Application.Context.GetSystemService(Android.Content.Context.NotificationService);
            // Single fails the test when the notification is missing or shown twice.
            var shown = manager.GetActiveNotifications().Single(n => n.Id == id).Notification;
            Assert.Equal(("Upload", "A record failed validation"), (shown.Title, shown.Text));
        }

        [Fact]
        public void UnderlineEffectIsReachedThroughItsGroupName()
        {
            // Forms.Init is called first so that Effect.Resolve can find the effect by its group
            // and name.
            Xamarin.Forms.Forms.Init(Application.Context, null);

            Assert.IsType<Roam.Droid.Effects.UnderlineLabelEffect>(Xamarin.Forms.Effect.Resolve("SELDATIX.UnderlineLabelEffect"));
        }
    }
}
