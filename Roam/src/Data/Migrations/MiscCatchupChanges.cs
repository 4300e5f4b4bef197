/*
 * Adds layout-related columns to the form, field and lookup tables with raw ALTER TABLE
 * statements, indexes the new AlvovexFormField.LayoutId column, and makes sure the
 * validation-error table exists. The statements run in order on the given connection.
 */
using Roam.Data.Model;
using Roam.Infrastructure.Migrations;
using SQLite;
using System.Linq.Expressions;

namespace Roam.Data.Migrations
{
    public class MiscCatchupChanges : DbMigration<MiscCatchupChanges>
    {
        public MiscCatchupChanges() : base(201810010000L, false)
        {
        }

        public override void Apply(SQLiteConnection connection)
        {
            // SQLite rejects ADD COLUMN for a column that already exists, so these statements
            // assume a schema that does not yet have these columns.
            connection.Execute("alter table AlvovexForm add column 'DynamicLayouts' varchar");
            connection.Execute("alter table AlvovexFormField add column 'InputSize' integer");
            connection.Execute("alter table AlvovexFormField add column 'LayoutId' varchar");
            connection.Execute("create index 'AlvovexFormField_LayoutId' on 'AlvovexFormField'('LayoutId')");
            connection.Execute("alter table AlvovexLookup add column 'DynamicLayouts' varchar");
            connection.Execute("alter table AlvovexLookupValue add column 'LayoutsToShow' varchar");
            connection.Execute("alter table AlvovexRecordLookupValue add column 'LayoutsToShow' varchar");

            // CreateTable only creates the table when it is absent, so it is harmless where
            // InitialMigration already made it.
            connection.CreateTable<AlvovexRecordValidationError>();
        }
    }
}
