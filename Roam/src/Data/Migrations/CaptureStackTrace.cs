/*
 * Adds a nullable StackTrace text column to AlvovexOperationLog. Existing log rows get null.
 */
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    public class CaptureStackTrace : DbMigration<CaptureStackTrace>
    {
        public CaptureStackTrace() : base(202001171202, false) { }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.Execute("alter table AlvovexOperationLog add column StackTrace varchar");
        }
    }
}
