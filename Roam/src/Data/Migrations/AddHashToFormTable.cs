using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    /// <summary>
    /// Adds a nullable Hash text column to AlvovexForm. Existing rows get null.
    /// </summary>
    public class AddHashToFormTable : DbMigration<AddHashToFormTable>
    {
        public AddHashToFormTable() : base(201812101242, false)
        {
        }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.Execute("alter table AlvovexForm add column 'Hash' varchar");
        }
    }
}
