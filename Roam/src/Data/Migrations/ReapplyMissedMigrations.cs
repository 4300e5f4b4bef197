/*
 * Reruns the lookup filtering columns and the upload history table migrations when the Migration
 * table records neither of their versions.
 */
using System;
using System.Collections.Generic;
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    public class ReapplyMissedMigrations : DbMigration<ReapplyMissedMigrations>
    {
        public ReapplyMissedMigrations() : base(201910211352, false)
        {
        }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            var appliedMigrations = connection.Query<List<int>>("select Version from Migration where Version IN ('201901240757', '201901241351')");
            // If even one of the two versions is recorded, nothing runs.
            if (appliedMigrations.Count == 0)
            {
                new AddedColumnsToSupportLookupFiltering().Apply(connection);
                new CreateUploadHistoryTable().Apply(connection);
            }
        }
    }
}
