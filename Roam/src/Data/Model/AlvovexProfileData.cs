/*
 * Stores named profile values, one row per Id. The constants are the key strings for the known
 * entries, such as the language, the username and the last-modified and last-deleted markers for
 * templates.
 */
using SQLite;
namespace Roam.Data.Model
{
    public class AlvovexProfileData
    {
        public const string Language = "languageUid";
        public const string Username = "username";
        public const string MyTasksPresent = "myTasksPresent";
        public const string LastDownloadTime = "lastDownloadTime";
        public const string QuestionnaireTemplateLastModified = "questionnaireTemplateLastModified";
        public const string QuestionnaireTemplateLastDeleted = "questionnaireTemplateLastDeleted";
        public const string WalkthroughTemplateLastModified = "walkthroughTemplateLastModified";
        public const string WalkthroughTemplateLastDeleted = "walkthroughTemplateLastDeleted";
        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
