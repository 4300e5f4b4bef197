/*
 * Adds AllowAddFromNewTaskPage to AlvovexForm and sets it to 1 on every existing form, so those
 * forms hold 1 rather than null.
 */
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    public class AllowAddFromNewTaskPageField : DbMigration<AllowAddFromNewTaskPageField>
    {
        public AllowAddFromNewTaskPageField() : base(202001161450, false) { }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.Execute("alter table AlvovexForm add column 'AllowAddFromNewTaskPage' integer");
            connection.Execute("update AlvovexForm set AllowAddFromNewTaskPage=1");
        }
    }
}
