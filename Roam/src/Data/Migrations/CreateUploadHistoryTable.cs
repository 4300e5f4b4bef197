/*
 * Creates the table mapped from the AlvovexUploadHistory model. ReapplyMissedMigrations can run
 * this Apply again.
 */
using Roam.Data.Model;
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    public class CreateUploadHistoryTable : DbMigration<CreateUploadHistoryTable>
    {
        public CreateUploadHistoryTable() : base(201901241351, false) { }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.CreateTable<AlvovexUploadHistory>();
        }
    }
}
