using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    /// <summary>
    /// Adds FileName to the photo table. This must run before the table is renamed to AlvovexFile.
    /// </summary>
    public class AddFileNameToPhotoTable : DbMigration<AddFileNameToPhotoTable>
    {
        public AddFileNameToPhotoTable() : base(202009041028, false) { }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.Execute("alter table AlvovexPhoto add column 'FileName' varchar");
        }
    }
}
