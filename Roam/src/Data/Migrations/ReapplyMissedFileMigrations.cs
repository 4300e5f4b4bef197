/*
 * Reruns the four steps that turn AlvovexPhoto into AlvovexFile, but only when the Migration table
 * records none of their versions.
 */
using System.Collections.Generic;
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    public class ReapplyMissedFileMigrations : DbMigration<ReapplyMissedFileMigrations>
    {
        public ReapplyMissedFileMigrations() : base(202105181625, false)
        {
        }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            var appliedMigrations = connection.Query<List<int>>("select Version from Migration where Version IN ('202009041028', '202009041529', '202009041531', '202009071230')");
            if (appliedMigrations.Count == 0)
            {
                // The order matters: FileName is added under the old table name, then the table is
                // renamed, then its column and indexes are renamed on AlvovexFile.
                new AddFileNameToPhotoTable().Apply(connection);
                new RenamePhotoToFile().Apply(connection);
                new RenameColumnPhotoIdToFileId().Apply(connection);
                new RenamePhotoIndexes().Apply(connection);
            }
        }
    }
}
