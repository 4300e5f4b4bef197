/*
 * Base for database migrations: subclasses implement Apply. The recorded name comes from the type
 * argument T, alongside a version and a first-run flag.
 */
using Roam.Utils;

namespace Roam.Infrastructure.Migrations
{
    public abstract class DbMigration<T> : IDbMigration
    {
        public abstract void Apply(SQLite.SQLiteConnection connection);

        public string Name { get; }
        public long Version { get; }
        public bool FirstRun { get; }

        protected DbMigration(long version, bool firstRun = false)
        {
            Name = typeof(T).Name;
            Version = version;
            FirstRun = firstRun;
        }
    }
}
