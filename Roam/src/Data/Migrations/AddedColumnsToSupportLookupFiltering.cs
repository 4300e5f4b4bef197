/*
 * Adds three text columns to AlvovexLookup and an IsHidden integer column to two lookup value
 * tables. No update follows, so existing rows hold null in every new column.
 * ReapplyMissedMigrations can run this Apply again.
 */
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    public class AddedColumnsToSupportLookupFiltering : DbMigration<AddedColumnsToSupportLookupFiltering>
    {
        public AddedColumnsToSupportLookupFiltering() : base(201901240757, false)
        {
        }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.Execute("alter table AlvovexLookup add column 'Datasource' varchar");
            connection.Execute("alter table AlvovexLookup add column 'Exclusion' varchar");
            connection.Execute("alter table AlvovexLookup add column 'MandatoryFilter' varchar");

            // The same IsHidden column goes on both the lookup values and the record lookup
            // values.
            connection.Execute("alter table AlvovexLookupValue add column 'IsHidden' integer");
            connection.Execute("alter table AlvovexRecordLookupValue add column 'IsHidden' integer");
        }
    }
}
