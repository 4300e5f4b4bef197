/*
 * Adds an integer CanView column to AlvovexFormSection and sets it to 1 on every existing row, so
 * no row is left null.
 */
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    public class AddCanViewToFormSection: DbMigration<AddCanViewToFormSection>
    {
        public AddCanViewToFormSection(): base(201901080741, false)
        {
        }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.Execute("alter table AlvovexFormSection add column 'CanView' integer");
            connection.Execute("update AlvovexFormSection set CanView=1"); // assume everything is Viewable by default
        }
    }
}
