/*
 * Creates the table mapped from the AlvovexWalkthroughTemplate model. ReRunMissedMigrations can
 * call this Apply again when version 202112311300 is not recorded.
 */
using Roam.Data.Model;
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    class AddWalkthroughTemplateTable : DbMigration<AddWalkthroughTemplateTable>
    {
        public AddWalkthroughTemplateTable() : base(202112311300, false)
        {
        }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.CreateTable<AlvovexWalkthroughTemplate>();
        }
    }
}
