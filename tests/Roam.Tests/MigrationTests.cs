/*
 * Checks that migrating a fresh test database records each migration exactly once, and that
 * running a new migrator over the same database afterwards changes neither the table and view
 * names nor the migration records.
 */
using System.Collections.Generic;
using System.Linq;
using Roam.Infrastructure;
using Roam.Infrastructure.Migrations;
using Xunit;

namespace Roam.Tests
{
    public class MigrationTests
    {
        [Fact]
        public void FreshDatabaseRecordsEveryMigrationOnceAndASecondRunChangesNothing()
        {
            // Migrate is chained on the new test database, so before already holds the state after
            // a first full migration.
            var database = new DataTestDatabase().Migrate();
            var before = Schema(database);

            // A second migrator runs over every migration again; the assertions require it to
            // leave the schema and the records as they were.
            new DbMigrator(database, DataTestDatabase.AllMigrations(), new DateTimeOffsetProvider()).Migrate();

            Assert.Equal(before, Schema(database));
            Assert.Contains("AlvovexRecordValueSplitView", before);
            // Counting the "migration " lines against the number of migrations catches a migration
            // that is recorded twice or not at all.
            Assert.Equal(DataTestDatabase.AllMigrations().Length, before.Count(line => line.StartsWith("migration ")));
        }

        /// <summary>
        /// Lists sqlite_master names in name order, then one "migration version name" line for each
        /// Migration row, so one list comparison covers both the schema and the migration records.
        /// </summary>
        private static List<string> Schema(DataTestDatabase database)
        {
            using (var connection = database.GetConnection())
            {
                return connection.QueryScalars<string>("select name from sqlite_master order by name")
                    .Concat(connection.Table<Migration>().ToList().Select(m => $"migration {m.Version} {m.Name}"))
                    .ToList();
            }
        }
    }
}
