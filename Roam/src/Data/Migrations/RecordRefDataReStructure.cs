using System.Linq.Expressions;
using Roam.Data.Model;
using Roam.Infrastructure.Migrations;
using SQLite;

namespace Roam.Data.Migrations
{
    public class RecordRefDataReStructure : DbMigration<RecordRefDataReStructure>
    {
        public RecordRefDataReStructure() : base(201812040808L, false) // 04/12/2018 8:08:24 AM  #RecordRefDataRestructure
        {
        }

        public override void Apply(SQLiteConnection connection)
        {
            var tempTableName = "AlvovexRecordRefData_temp";

            // Preemptively drop the existing indexes for the AlvovexRecordRefData table because we are temporarily renaming the table.
            connection.Execute("drop index AlvovexRecordRefData_BmsId");
            connection.Execute("drop index AlvovexRecordRefData_ListId");
            connection.Execute("drop index AlvovexRecordRefData_ParentId");
            connection.Execute("drop index AlvovexRecordRefData_RecordId");
            connection.Execute("drop index AlvovexRecordRefData_UniqueId");

            // Rename and create new table
            connection.Execute("alter table AlvovexRecordRefData rename to " + tempTableName);
            connection.CreateTable<AlvovexRecordRefData>();

            // Cope Previous data
            var sqlQuery = "insert or replace into AlvovexRecordRefData (Id, RecordId, UniqueId, ListId, BmsId, Value) select Id, RecordId, UniqueId, ListId, BmsId, Value from " + tempTableName;
            connection.Execute(sqlQuery);

            // Drop temp table
            connection.Execute("drop table " + tempTableName);
        }
    }
}
