/*
 * Holds a Condition string for one combination of Roles, lookup value and lookup.
 */
using PropertyChanged;
using SQLite;

namespace Roam.Data.Model
{
    [AddINotifyPropertyChangedInterface]
    public class AlvovexLookupValueCondition
    {
        private const string IndexName = "AlvovexLookupValueConditionId";

        /// <summary>
        /// The three columns share one unique index, so only the combination must be unique.
        /// </summary>
        [Indexed(Name = IndexName, Unique = true)]
        public string Roles { get; set; }

        [Indexed(Name = IndexName, Unique = true)]
        public string LookupValueId { get; set; }

        [Indexed(Name = IndexName, Unique = true)]
        public string LookupId { get; set; }

        public string Condition { get; set; }
    }
}
