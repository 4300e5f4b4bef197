using Roam.Data.Model;
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    /// <summary>
    /// Adds the table for AlvovexFilterHash rows, using its mapped model.
    /// </summary>
    public class CreateFilterHashTable : DbMigration<CreateFilterHashTable>
    {
        public CreateFilterHashTable() : base(201812061043, false) { }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.CreateTable<AlvovexFilterHash>();
        }
    }
}
