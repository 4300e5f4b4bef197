/*
 * Supplies a synchronous SQLiteConnection for the database.
 */
using SQLite;

namespace Roam.Utils
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }
}
