using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    /// <summary>
    /// The indexes keep their AlvovexPhoto names after the table rename, so they are dropped and
    /// recreated under AlvovexFile names.
    /// </summary>
    public class RenamePhotoIndexes : DbMigration<RenamePhotoIndexes>
    {
        public RenamePhotoIndexes() : base(202009071230, false) { }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.Execute("drop index AlvovexPhoto_FieldId");
            connection.Execute("drop index AlvovexPhoto_RecordId");

            connection.Execute("create index AlvovexFile_FieldId on AlvovexFile(FieldId)");
            connection.Execute("create index AlvovexFile_RecordId on AlvovexFile(RecordId)");
        }
    }
}
