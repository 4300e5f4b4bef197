using System.Linq.Expressions;
using Roam.Data.Model;
using Roam.Infrastructure.Migrations;
using SQLite;

namespace Roam.Data.Migrations
{
    public class RefDataRecordFilterIndex : DbMigration<RefDataRecordFilterIndex>
    {
        public RefDataRecordFilterIndex() : base(201812040839L, false) // 04/12/2018 8:39:15 AM  #RefDataRecordFilterTableIndex
        {
        }

        public override void Apply(SQLiteConnection connection)
        {
            var tempTableName = "AlvovexRefDataRecordFilter_temp";

            // Preemptively drop the existing indexes for the AlvovexRefDataRecordFilter table because we are temporarily renaming the table.
            connection.Execute("drop index AlvovexRefDataRecordFilter_AlvovexRefDataRecordUniqueId");

            // Rename and create new table
            connection.Execute("alter table AlvovexRefDataRecordFilter rename to " + tempTableName);
            connection.CreateTable<AlvovexRefDataRecordFilter>();

            // Cope Previous data
            var sqlQuery = "insert or replace into AlvovexRefDataRecordFilter (Id, AlvovexRefDataRecordUniqueId, FilterId) select AlvovexRefDataRecordUniqueId || FilterId, AlvovexRefDataRecordUniqueId, FilterId from " + tempTableName;
            connection.Execute(sqlQuery);

            // Drop temp table
            connection.Execute("drop table " + tempTableName);
        }
    }
}
