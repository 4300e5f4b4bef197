using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    /// <summary>
    /// Adds a nullable QrCodeTarget text column to AlvovexFormField.
    /// </summary>
    public class AddQrCodeTargetColumn : DbMigration<AddQrCodeTargetColumn>
    {
        public AddQrCodeTargetColumn() : base(202101042235, false) { }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.Execute("alter table AlvovexFormField add column 'QrCodeTarget' varchar");
        }
    }
}
