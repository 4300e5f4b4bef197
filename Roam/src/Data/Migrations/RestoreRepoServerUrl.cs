/*
 * On iOS, stores a server URL setting in AlvovexSetting when none is stored yet. The URL comes
 * from the settings file or, failing that, from the app preferences. Nothing happens on other
 * platforms, when a non-empty URL is already stored, or when neither source has one. It is the one
 * migration here that passes true as the second base argument.
 */
using Roam.Data.Model;
using Roam.Infrastructure.Migrations;
using Roam.Utils;
using SQLite;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Roam.Data.Migrations
{
    class RestoreRepoServerUrl : DbMigration<RestoreRepoServerUrl>
    {
        private readonly IFileUtils _fileUtils;
        public RestoreRepoServerUrl(IFileUtils fileUtils) : base(202205041330, true)
        {
            _fileUtils = fileUtils;
        }

        public override void Apply(SQLiteConnection connection)
        {
            // Every other platform returns before touching the database.
            if (Device.RuntimePlatform != Device.iOS)
            {
                return;
            }

            if (RepoHasServerUrl(connection))
            {
                return;
            }

            // An empty result from both sources means nothing is written.
            var appServerUrl = GetCachedServerUrl();
            if (!string.IsNullOrEmpty(appServerUrl))
            {
                var settings = new AlvovexSetting()
                {
                    Key = (int)RoamSetting.ServerUrl,
                    Value = appServerUrl
                };

                // InsertOrReplace writes the setting with its key and the found URL.
                connection.InsertOrReplace(settings);
            }
        }

        private bool RepoHasServerUrl(SQLiteConnection connection)
        {
            // A missing row, a null value and an empty value all count as no URL.
            var serverUrl = connection.Table<AlvovexSetting>().Where(cs => cs.Key == (int)RoamSetting.ServerUrl).FirstOrDefault()?.Value;
            return !string.IsNullOrEmpty(serverUrl);
        }

        private string GetCachedServerUrl()
        {
            var settingsFile = new SettingsFile(_fileUtils);
            // The settings file is read first. The app preferences are only read when the file
            // gives a null or empty URL.
            var serverUrl = settingsFile.Load().GetServerUrl();
            if (!string.IsNullOrEmpty(serverUrl))
            {
                return serverUrl;
            }

            var appPreferences = new AppPreferences();
            return appPreferences.GetServerUrl();
        }
    }
}
