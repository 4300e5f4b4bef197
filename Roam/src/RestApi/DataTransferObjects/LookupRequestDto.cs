/*
 * Builds a lookup request from an AlvovexLookup through Create, which copies the lookup's UniqueId
 * into LookupIdentifier and its datasource, mandatory filter and exclusion strings into the
 * matching properties.
 */
using Roam.Data.Model;

namespace Roam.RestApi.DataTransferObjects
{
    public class LookupRequestDto
    {
        public string LookupIdentifier { get; set; }
        
        public string Datasource { get; set; }

        public string Exclusion { get; set; }

        public string MandatoryFilter { get; set; }

        public static LookupRequestDto Create(AlvovexLookup lookup)
        {
            return new LookupRequestDto
            {
                LookupIdentifier = lookup.UniqueId,
                Datasource = lookup.Datasource,
                MandatoryFilter = lookup.MandatoryFilter,
                Exclusion = lookup.Exclusion
            };
        }
    }
}
