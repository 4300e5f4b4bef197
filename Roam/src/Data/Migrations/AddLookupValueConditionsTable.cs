using Roam.Data.Model;
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    /// <summary>
    /// Adds the table for AlvovexLookupValueCondition rows, using its mapped model.
    /// </summary>
    class AddLookupValueConditionsTable : DbMigration<AddLookupValueConditionsTable>
    {
        public AddLookupValueConditionsTable() : base(202209081328, false)
        {
        }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.CreateTable<AlvovexLookupValueCondition>();
        }
    }
}
