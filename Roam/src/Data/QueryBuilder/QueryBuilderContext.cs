/*
 * Holds the mutable state of one query: its clauses in the order they were added, an optional row
 * limit and the current table alias. Clone copies this state through a JSON round trip, whose Auto
 * type names restore each IClause as its concrete class.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Roam.Data.QueryBuilder.Clauses;

namespace Roam.Data.QueryBuilder
{
    public class QueryBuilderContext
    {
        public int? Limit { get; set; }
        
        public ICollection<IClause> Clauses { get; } = new List<IClause>();

        public string Alias { get; set; }

        public void Add(IClause clause)
        {
            Clauses.Add(clause);
        }

        public QueryBuilderContext Clone()
        {
            var serialisationSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
            var serialised = JsonConvert.SerializeObject(this, serialisationSettings);
            return JsonConvert.DeserializeObject<QueryBuilderContext>(serialised, serialisationSettings);
        }
    }
}
