// Stands in for Plugin.Media (Xam.Plugin.Media): this machine has no camera or gallery, so the photo taken or
// picked is the image file that the setting ROAM_PHOTO names; with no such file the user is taken to cancel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose()
        {
        }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        private static string PhotoPath => Environment.GetEnvironmentVariable("ROAM_PHOTO");

        public bool IsCameraAvailable => File.Exists(PhotoPath);

        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// Stores the photo as the options name it, under Pictures in the app data folder.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (!File.Exists(PhotoPath))
            {
                return Task.FromResult<MediaFile>(null);
            }
            var folder = Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "Pictures", options.Directory ?? string.Empty));
            var path = Path.Combine(folder.FullName, options.Name ?? $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}{Path.GetExtension(PhotoPath)}");
            File.Copy(PhotoPath, path, true);
            return Task.FromResult(new MediaFile(path));
        }

        public Task<MediaFile> PickPhotoAsync() => Task.FromResult(File.Exists(PhotoPath) ? new MediaFile(PhotoPath) : null);

        public async Task<List<MediaFile>> PickPhotosAsync()
        {
            var file = await PickPhotoAsync();
            return file == null ? null : new List<MediaFile> { file };
        }
    }
}
