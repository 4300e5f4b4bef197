/*
 * Single entry point that runs database migrations in one Migrate call.
 */
namespace Roam.Infrastructure.Migrations
{
    public interface IDbMigrator
    {
        void Migrate();
    }
}
