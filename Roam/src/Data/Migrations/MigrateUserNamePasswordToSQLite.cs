using Roam.Data.Model;
using Roam.Infrastructure.Migrations;
using Roam.Utils;

namespace Roam.Data.Migrations
{
    /// <summary>
    /// Copies the stored user name into AlvovexSetting as the last logged-in user.
    /// </summary>
    internal class MigrateUsernamePasswordToSQLite : DbMigration<MigrateUsernamePasswordToSQLite>
    {
        private readonly IFileUtils _fileUtils;

        public MigrateUsernamePasswordToSQLite(IFileUtils fileUtils) : base(202012141257, false)
        {
            _fileUtils = fileUtils;
        }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            var kvPairCredentials = _fileUtils.RetrieveCredentials();
            // The insert happens only when a key (the user name) is present.
            if (!string.IsNullOrEmpty(kvPairCredentials.Key))
            {        
                var insertScript = "INSERT INTO AlvovexSetting (key, value) VALUES (?, ?)";
                // A plain insert. It fails if the UserId setting already exists and the
                // key column is unique.
                connection.Execute(insertScript, (int)RoamSetting.UserId, kvPairCredentials.Key);
            }
        }
    }
}
