using System;
using System.IO;
using System.Linq;
using Roam.Infrastructure;
using Roam.Infrastructure.Migrations;
using Roam.Utils;
using SQLite;
using Xunit;

namespace Roam.Tests
{
    public class MigrationTests
    {
        private class FileDatabase : ISQLite
        {
            private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");

            public SQLiteConnection GetConnection()
            {
                var connection = new SQLiteConnection(_path);
                SQLitePCL.raw.sqlite3_db_config(connection.Handle, 1013, 1, out _);
                SQLitePCL.raw.sqlite3_db_config(connection.Handle, 1014, 1, out _);
                return connection;
            }
        }

        [Fact]
        public void FreshDatabaseRecordsEveryMigrationOnce()
        {
            var database = new FileDatabase();
            var migrations = typeof(DbMigrator).Assembly.GetTypes()
                .Where(t => typeof(IDbMigration).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (IDbMigration) Activator.CreateInstance(t))
                .ToList();

            new DbMigrator(database, migrations, new DateTimeOffsetProvider()).Migrate();
            new DbMigrator(database, migrations, new DateTimeOffsetProvider()).Migrate();

            using (var connection = database.GetConnection())
            {
                Assert.Equal(migrations.Count, connection.Table<Migration>().Count());
            }
        }
    }
}
