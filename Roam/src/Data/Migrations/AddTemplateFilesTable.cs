/*
 * Creates the table mapped from the AlvovexTemplateFile model. ReRunMissedMigrations can call this
 * Apply again outside the normal version order.
 */
using Roam.Data.Model.Templates;
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    class AddTemplateFilesTable : DbMigration<AddTemplateFilesTable>
    {
        public AddTemplateFilesTable() : base(202203281300, false)
        {
        }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.CreateTable<AlvovexTemplateFile>();
        }
    }
}
