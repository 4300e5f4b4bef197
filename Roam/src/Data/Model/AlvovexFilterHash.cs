/*
 * Turns a component DTO's hashed-filter map into storable rows, with each key as FilterId and each
 * value as Hash. A null map yields no rows, and the projection runs lazily as it is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using Roam.RestApi.DataTransferObjects;
using SQLite;

namespace Roam.Data.Model
{
    public class AlvovexFilterHash
    {
        [PrimaryKey]
        public string FilterId { get; set; }

        public string Hash { get; set; }

        public static IEnumerable<AlvovexFilterHash> LoadFromDto(ComponentDataDto refDataDto)
        {
            return refDataDto.HashedFilters == null
                ? Enumerable.Empty<AlvovexFilterHash>()
                : refDataDto.HashedFilters.Select(h => new AlvovexFilterHash
                {
                    FilterId = h.Key,
                    Hash = h.Value
                });
        }
    }
}
