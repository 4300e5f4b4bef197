/*
 * Applies pending schema migrations in one SQLite transaction. It reads the highest recorded
 * version from the Migration table, runs newer migrations in ascending version order, and records
 * each one. On a database with no tables yet, only first-run migrations execute; on an existing
 * one, only the others do. Every pending migration is recorded either way. Any exception rolls
 * back the whole batch and is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Roam.Utils;

namespace Roam.Infrastructure.Migrations
{
    public class DbMigrator : IDbMigrator
    {
        private readonly ISQLite _database;
        private readonly IEnumerable<IDbMigration> _migrations;
        private readonly IDateTimeOffsetProvider _dateTimeOffsetProvider;
        private readonly bool _closeConnection;

        public DbMigrator(ISQLite database, IEnumerable<IDbMigration> migrations, IDateTimeOffsetProvider dateTimeOffsetProvider, bool closeConnection = true)
        {
            _database = database;
            _dateTimeOffsetProvider = dateTimeOffsetProvider;
            _migrations = migrations ?? Enumerable.Empty<IDbMigration>();
            _closeConnection = closeConnection;
        }

        public void Migrate()
        {
            SQLite.SQLiteConnection connection = null;

            try
            {
                connection = _database.GetConnection();
                connection.BeginTransaction();
                // Checked before CreateTable below, since that would itself add a table and make
                // every database look existing.
                bool isNewDatabase = !connection.ExecuteScalar<bool>("select exists (select * from sqlite_master where type = 'table')");
                
                connection.CreateTable<Migration>();

                // FirstOrDefault yields 0 on an empty table, so every migration with a positive
                // version counts as pending.
                var latestMigration = connection
                    .Table<Migration>()
                    .OrderByDescending(m => m.Version)
                    .Select(m => m.Version)
                    .FirstOrDefault();

                var migrations = _migrations
                    .Where(m => m.Version > latestMigration)
                    .OrderBy(m => m.Version)
                    .ToArray();

                // With nothing to apply, the transaction is committed before the early return so it
                // does not stay open on the connection.
                if (!migrations.Any())
                {
                    connection.Commit();
                    return;
                }

                foreach (var migration in migrations)
                {
                    // Example: on a new database, a migration with FirstRun true runs, while one
                    // with FirstRun false is skipped but still recorded, so it never runs later.
                    if (isNewDatabase && migration.FirstRun || !isNewDatabase && !migration.FirstRun)
                    {
                        migration.Apply(connection);
                    }

                    connection.Insert(new Migration()
                    {
                        Version = migration.Version,
                        Name = migration.Name,
                        Applied = _dateTimeOffsetProvider.Now.UtcDateTime.ToString("O")
                    });
                }

                connection.Commit();
            }
            catch (Exception)
            {
                connection?.Rollback();
                throw;
            }
            finally
            {
                // With closeConnection false, the caller keeps the connection open, even after a
                // failure.
                if (_closeConnection)
                {
                    connection?.Close();
                }
            }
        }
    }
}
