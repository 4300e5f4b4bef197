/*
 * Renames the PhotoId column of AlvovexFile to FileId. It needs RenamePhotoToFile to have run
 * first.
 */
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    public class RenameColumnPhotoIdToFileId : DbMigration<RenameColumnPhotoIdToFileId>
    {
        public RenameColumnPhotoIdToFileId() : base(202009041531, false) { }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.Execute("alter table AlvovexFile rename column PhotoId to FileId");
        }
    }
}
