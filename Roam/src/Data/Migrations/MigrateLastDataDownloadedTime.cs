/*
 * Copies the stored last download time from AlvovexProfileData into AlvovexSetting, under the
 * LastRefDataUpdateServerTime key.
 */
using Roam.Data.Model;
using Roam.Infrastructure.Migrations;
using System.Linq;

namespace Roam.Data.Migrations
{
    internal class MigrateLastDataDownloadedTime : DbMigration<MigrateLastDataDownloadedTime>
    {
        public MigrateLastDataDownloadedTime() : base(202109131300, false)
        {
        }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            // Only the first row named lastDownloadTime is read. When there is none, nothing is
            // inserted.
            var alvovexProfileData = connection.Table<AlvovexProfileData>().FirstOrDefault(x => x.Name == "lastDownloadTime");
            if (alvovexProfileData != null)
            {
                var insertScript = "INSERT INTO AlvovexSetting (key, value) VALUES (?, ?)";
                // The key is stored as the enum's integer value. This is a plain insert, so an
                // existing row with that key is not replaced.
                connection.Execute(insertScript,
                                   (int)RoamSetting.LastRefDataUpdateServerTime, 
                                   alvovexProfileData.Value);
            }
        }
    }
}
