// Stands in for Xamarin.Essentials.FileSystem: the app's folders on this machine. The app data folder is the one
// setting that all stand-ins share: ROAM_APPDATA, by default LocalApplicationData/Roam.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>
        /// The app's own data folder, made if missing.
        /// </summary>
        public static string AppDataDirectory =>
            Directory.CreateDirectory(Environment.GetEnvironmentVariable("ROAM_APPDATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Roam")).FullName;

        /// <summary>
        /// The cache folder inside the app data folder, made if missing.
        /// </summary>
        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataDirectory, "cache")).FullName;
    }
}
