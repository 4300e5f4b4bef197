using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    /// <summary>
    /// Adds a nullable KeywordField text column to AlvovexFormField.
    /// </summary>
    public class AddKeywordFieldColumn : DbMigration<AddKeywordFieldColumn>
    {
        public AddKeywordFieldColumn() : base(202205121425, false) { }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.Execute("alter table AlvovexFormField add column 'KeywordField' varchar");
        }
    }
}
