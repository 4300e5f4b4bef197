/*
 * Creates a view that splits each semicolon-separated record value into one row per piece. Every
 * row carries the source row's other columns.
 */
using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    public class CreateSplitView : DbMigration<CreateSplitView>
    {
        public CreateSplitView() : base(201908011547, false) { }

        /// <summary>
        /// Each recursive step takes the text before the next ';' as Value and keeps the remainder.
        /// For 'a;b', the seed has Rest 'a;b;', then 'a' with 'b;', then 'b' with ''. The seed's
        /// empty Value and any empty piece are filtered out. The seed's WHERE Id keeps only rows
        /// whose Id SQLite treats as true.
        /// </summary>
        public const string CreateViewScript = @"
            CREATE VIEW AlvovexRecordValueSplitView AS

            WITH RECURSIVE Split(Id, RecordId, ComponentFieldId, FieldId, IsDirty, IsReadable, IsWritable, ServerValue, Value, Rest) AS (
              SELECT Id, RecordId, ComponentFieldId, FieldId, IsDirty, IsReadable, IsWritable, ServerValue, '', RecordValue.Value || ';'
              FROM AlvovexRecordValue RecordValue WHERE Id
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

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.Execute(CreateViewScript);
        }
    }
}
