using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    /// <summary>
    /// Later migrations refer to AlvovexFile, so they depend on this rename having run first.
    /// </summary>
    public class RenamePhotoToFile : DbMigration<RenamePhotoToFile>
    {
        public RenamePhotoToFile() : base(202009041529, false) { }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.Execute("alter table AlvovexPhoto rename to AlvovexFile");
        }
    }
}
