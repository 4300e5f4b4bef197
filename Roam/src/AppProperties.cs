/*
 * Holds a string constant used as the current-user-id key.
 */
namespace Roam
{
    public class AppProperties
    {
        public const string CurrentUserId = "CurrentUserId";
    }
}
