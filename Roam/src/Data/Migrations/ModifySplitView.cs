/*
 * Replaces AlvovexRecordValueSplitView with a view whose seed reads every AlvovexRecordValue row,
 * without the WHERE Id filter used in CreateSplitView.
 */
using Roam.Infrastructure.Migrations;
using SQLite;

namespace Roam.Data.Migrations
{
    public class ModifySplitView : DbMigration<ModifySplitView>
    {
        public ModifySplitView() : base(201910311557, false) { }

        /// <summary>
        /// The split works as before: 'x;;y' yields 'x' and 'y', with the empty middle piece
        /// dropped. A null Value makes Rest null, so that row yields no pieces.
        /// </summary>
        public const string CreateViewScript = @"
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
        ";

        public override void Apply(SQLiteConnection connection)
        {
            // DROP VIEW without IF EXISTS fails when the view is missing, so this needs
            // CreateSplitView to have run first.
            connection.Execute("DROP VIEW AlvovexRecordValueSplitView");
            connection.Execute(CreateViewScript);
        }
    }
}
