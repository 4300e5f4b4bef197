using System.IO;
using Roam.Utils;
using SQLite;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(Roam.Droid.SQLite_Android))]

namespace Roam.Droid
{
    /// <summary>
    /// Opens a new connection on the app's database file on every call, so a caller may close its
    /// own. Double-quoted string literals are allowed, as the device's SQLite allows them.
    /// </summary>
    public class SQLite_Android : ISQLite
    {
        const string DatabaseFileName = "roam.db3";
        const int EnableDoubleQuotedStringsInDml = 1013;
        const int EnableDoubleQuotedStringsInDdl = 1014;

        public SQLiteConnection GetConnection()
        {
            var connection = new SQLiteConnection(Path.Combine(FileSystem.AppDataDirectory, DatabaseFileName));

            SQLitePCL.raw.sqlite3_db_config(connection.Handle, EnableDoubleQuotedStringsInDml, 1, out _);
            SQLitePCL.raw.sqlite3_db_config(connection.Handle, EnableDoubleQuotedStringsInDdl, 1, out _);

            return connection;
        }
    }
}
