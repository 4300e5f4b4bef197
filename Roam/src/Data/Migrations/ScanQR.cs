/*
 * Adds an AllowQrScan integer column to AlvovexFormField and sets it to 0 on every existing field,
 * so those fields start with 0 rather than null.
 */
using Roam.Infrastructure.Migrations;
using Roam.Utils;
using Autofac;
using SQLite;
using Roam.Infrastructure;
using Roam.Data.Model;

namespace Roam.Data.Migrations
{
    public class ScanQR : DbMigration<ScanQR>
    {
        public ScanQR() : base(202008181435, false) { }

        public override void Apply(SQLiteConnection connection)
        {
            connection.Execute("alter table AlvovexFormField add column 'AllowQrScan' integer");
            connection.Execute("update AlvovexFormField set AllowQrScan=0");
        }
    }
}
