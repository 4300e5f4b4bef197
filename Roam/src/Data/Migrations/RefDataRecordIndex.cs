/*
 * Replaces the AlvovexRefDataRecord UniqueId index with a unique index built through sqlite-net's
 * CreateIndex.
 */
using Roam.Data.Model;
using Roam.Infrastructure.Migrations;
using SQLite;
using System.Linq.Expressions;

namespace Roam.Data.Migrations
{
    public class RefDataRecordIndex : DbMigration<RefDataRecordIndex>
    {
        public RefDataRecordIndex() : base(201811281438L, false) // 28/11/2018 2:38 PM #RefDataTableIndex
        {
        }

        public override void Apply(SQLiteConnection connection)
        {
            // Plain DROP INDEX fails if the index is missing. The unique index that follows fails
            // if duplicate UniqueIds exist.
            connection.Execute("drop index AlvovexRefDataRecord_UniqueId");
            connection.CreateIndex<AlvovexRefDataRecord>(r => r.UniqueId, true);
        }
    }
}
