using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    /// <summary>
    /// Adds a nullable Hash text column to AlvovexQuestionnaireTemplate. Existing rows stay null
    /// until they are updated.
    /// </summary>
    public class AddHashToQuestionnaireTemplates : DbMigration<AddHashToQuestionnaireTemplates>
    {
        public AddHashToQuestionnaireTemplates() : base(201812131119, false)
        {
        }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.Execute("alter table AlvovexQuestionnaireTemplate add column 'Hash' varchar");
        }
    }
}
