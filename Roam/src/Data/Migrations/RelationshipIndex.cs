using System.Linq;
using Roam.Data.Model;
using Roam.Infrastructure.Migrations;
using Roam.Utils;
using Xamarin.Essentials;

namespace Roam.Data.Migrations
{
    /// <summary>
    /// Rebuilds the relationship table so that each row gets an Id made from its relationship and
    /// key values.
    /// </summary>
    public class RelationshipIndex: DbMigration<RelationshipIndex>
    {
        public RelationshipIndex() : base(201812040849, false) { }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            // The old table is kept under this name only until its rows are copied, then it is
            // dropped.
            var tempTableName = "AlvovexRelationship_temp";

            // rename the table
            connection.Execute("alter table AlvovexRelationship rename to " + tempTableName);

            // crate a new table
            connection.CreateTable<AlvovexRelationship>();

            // transfer the data from the temp table with the new Id column. 
            var sql = $"insert or replace into AlvovexRelationship (Id, RelationshipId, PrimaryKeyValue, ForeignKeyValue) " +
                      $"select RelationshipId || PrimaryKeyValue || ForeignKeyValue, RelationshipId, PrimaryKeyValue, ForeignKeyValue from {tempTableName}";

            // The Id is the plain concatenation of RelationshipId, PrimaryKeyValue and
            // ForeignKeyValue. Rows that produce the same Id collapse into one, because "insert or
            // replace" keeps the last row copied.
            connection.Execute(sql);

            // remove the temp table
            connection.Execute("drop table " + tempTableName);
        }
    }
}
