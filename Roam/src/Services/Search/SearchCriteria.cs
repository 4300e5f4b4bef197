/*
 * Holds one search condition: a field id, an optional operator, and a value trimmed of outer
 * whitespace; a null value stays null.
 */
namespace Roam.Services.Search
{
    public class SearchCriteria
    {
        public SearchCriteria(string field, string queryOperator, string value)
        {
            Field = field;
            QueryOperator = queryOperator;
            Value = value?.Trim();
        }

        public string Field { get; }
        public string QueryOperator { get; }
        public string Value { get; }
    }
}
