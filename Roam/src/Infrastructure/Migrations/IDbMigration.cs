/*
 * Named, versioned database migration applied to a SQLite connection passed in.
 */
using SQLite;

namespace Roam.Infrastructure.Migrations
{
    public interface IDbMigration
    {
        string Name { get; }
        long Version { get; }
        bool FirstRun { get; }
        void Apply(SQLiteConnection connection);
    }
}
