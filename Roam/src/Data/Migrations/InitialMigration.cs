/*
 * Builds the first database schema. Apply first creates each listed model table through
 * sqlite-net's CreateTable, which takes the columns and indexes from the model class. It then adds
 * a SQL view over AlvovexRecordValue that splits each semicolon-separated Value into one row per
 * item. This lets multi-item values, such as multi-lookup selections, be joined and filtered like
 * single values.
 */
using Roam.Data.Model;
using Roam.Data.Model.Templates;
using Roam.Infrastructure.Migrations;
using SQLite;
using System.Linq.Expressions;

namespace Roam.Data.Migrations
{
    public class InitialMigration : DbMigration<InitialMigration>
    {
        public InitialMigration() : base(1L, true)
        {
        }

        public override void Apply(SQLiteConnection connection)
        {
            connection.CreateTable<AlvovexForm>();
            connection.CreateTable<AlvovexFormSection>();
            connection.CreateTable<AlvovexFormField>();
            connection.CreateTable<AlvovexRecord>();
            connection.CreateTable<AlvovexRecordValue>();

            connection.CreateTable<AlvovexLookup>();
            connection.CreateTable<AlvovexLookupValue>();
            connection.CreateTable<AlvovexRecordLookupValue>();

            connection.CreateTable<AlvovexMatrix>();
            connection.CreateTable<AlvovexMatrixAxis>();
            connection.CreateTable<AlvovexMatrixValue>();
            connection.CreateTable<AlvovexMatrixResult>();

            connection.CreateTable<AlvovexRefDataType>();
            connection.CreateTable<AlvovexRefDataRecord>();
            connection.CreateTable<AlvovexRecordRefData>();

            connection.CreateTable<AlvovexOperationLog>();
            connection.CreateTable<AlvovexProfileData>();

            connection.CreateTable<AlvovexSetting>();

            connection.CreateTable<AlvovexQuestionnaireTemplate>();
            connection.CreateTable<AlvovexQuestionnaireTemplateKeyword>();

            connection.CreateTable<AlvovexRelationship>();
            connection.CreateTable<AlvovexFormFieldRelationship>();

            connection.CreateTable<AlvovexRefDataRecordFilter>();

            connection.CreateTable<AlvovexFile>();

            connection.CreateTable<AlvovexRecordValidationError>();

            connection.CreateTable<AlvovexFilterHash>();
            connection.CreateTable<AlvovexUploadHistory>();

            connection.CreateTable<AlvovexRecordPageVisibility>();

            connection.CreateTable<AlvovexRefDataRecordQRTarget>();

            connection.CreateTable<AlvovexWalkthroughTemplate>();

            connection.CreateTable<AlvovexTemplateFile>();

            connection.CreateTable<AlvovexLookupValueCondition>();

            connection.CreateTable<AlvovexLinkCount>();

            // The recursive CTE appends a trailing ';' so that the last item is also cut off. For
            // example, Value 'a;b' seeds Rest 'a;b;', then yields Value 'a' with Rest 'b;', then
            // Value 'b' with Rest '', and recursion stops. SUBSTR from position 0 returns the
            // characters before the ';'. The empty seed row and empty items from ';;' are dropped
            // by the final WHERE. A NULL Value makes Rest NULL, so it yields no rows.
            connection.Execute(@"
            CREATE VIEW AlvovexRecordValueSplitView AS

            WITH RECURSIVE Split(Id, RecordId, ComponentFieldId, FieldId, IsDirty, IsReadable, IsWritable, ServerValue, Value, Rest) AS (
              SELECT Id, RecordId, ComponentFieldId, FieldId, IsDirty, IsReadable, IsWritable, ServerValue, '', RecordValue.Value || ';'
              FROM AlvovexRecordValue RecordValue
              UNION ALL
              SELECT Id, RecordId, ComponentFieldId, FieldId, IsDirty, IsReadable, IsWritable, ServerValue,
                     SUBSTR(rest, 0, instr(rest, ';')),
                     SUBSTR(rest, instr(rest, ';') + 1)
                FROM Split
               WHERE rest <> '')
  	 
            SELECT Id, RecordId, ComponentFieldId, FieldId, IsDirty, IsReadable, IsWritable, ServerValue, RecordValue.Value
            FROM Split RecordValue
            WHERE RecordValue.Value <> '';
        ");
        }
    }
}
