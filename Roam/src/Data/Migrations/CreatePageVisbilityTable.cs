using Roam.Data.Model;
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    /// <summary>
    /// Adds the table for AlvovexRecordPageVisibility rows, using its mapped model.
    /// </summary>
    public class CreatePageVisbilityTable : DbMigration<CreatePageVisbilityTable>
    {
        public CreatePageVisbilityTable() : base(201905031041, false) { }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.CreateTable<AlvovexRecordPageVisibility>();
        }
    }
}
