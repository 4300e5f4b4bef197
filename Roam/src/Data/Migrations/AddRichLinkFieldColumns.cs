using Roam.Infrastructure.Migrations;

namespace Roam.Data.Migrations
{
    /// <summary>
    /// Adds four nullable rich link text columns to AlvovexFormField. Existing fields get null in
    /// each of them.
    /// </summary>
    public class AddRichLinkFieldColumns : DbMigration<AddRichLinkFieldColumns>
    {
        public AddRichLinkFieldColumns() : base(202205100943, false) { }

        public override void Apply(SQLite.SQLiteConnection connection)
        {
            connection.Execute("alter table AlvovexFormField add column 'RichLinkTitle' varchar");
            connection.Execute("alter table AlvovexFormField add column 'RichLinkSummary' varchar");
            connection.Execute("alter table AlvovexFormField add column 'RichLinkIconCode' varchar");
            connection.Execute("alter table AlvovexFormField add column 'RichLinkExternalLink' varchar");
        }
    }
}
