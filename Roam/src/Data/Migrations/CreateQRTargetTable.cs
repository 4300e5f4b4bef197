using Roam.Data.Model;
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    /// <summary>
    /// Adds the table for AlvovexRefDataRecordQRTarget rows, using its mapped model.
    /// </summary>
    public class CreateQRTargetTable : DbMigration<CreateQRTargetTable>
    {
        public CreateQRTargetTable() : base(202101221032, false)
        {
        }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.CreateTable<AlvovexRefDataRecordQRTarget>();
        }
    }
}
