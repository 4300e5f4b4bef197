/*
 * Creates the walkthrough template and template file tables again when the Migration table records
 * neither of their versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    public class ReRunMissedMigrations : DbMigration<ReRunMissedMigrations>
    {
        public ReRunMissedMigrations() : base(202205261118, false) { }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            var appliedMigrations = connection.Query<List<int>>("select Version from Migration where Version IN ('202112311300', '202203281300')");
            
            // if not applied, apply migrations
            if (appliedMigrations.Count == 0)
            {
                new AddWalkthroughTemplateTable().Apply(connection);
                new AddTemplateFilesTable().Apply(connection);
            }
        }
    }
}
