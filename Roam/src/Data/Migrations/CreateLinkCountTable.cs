/*
 * Creates the table mapped from the AlvovexLinkCount model, with its columns taken from that
 * model.
 */
using Roam.Data.Model;
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    public class CreateLinkCountTable : DbMigration<CreateLinkCountTable>
    {
        public CreateLinkCountTable() : base(202210101232, false) { }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.CreateTable<AlvovexLinkCount>();
        }
    }
}
