/*
 * Describes a lookup response: for one lookup identifier, a list of name/value entries, each
 * carrying filters that pair a condition string with a list of role names.
 */
using System.Collections.Generic;

namespace Roam.RestApi.DataTransferObjects
{
    public class LookupResponseDto
    {
        public string LookupIdentifier { get; set; }

        public IEnumerable<LookupValuesDto> Values { get; set; }
    }
    
    public class LookupValuesDto
    {
        public string Name { get; set; }   

        public string Value { get; set; }

        public IEnumerable<LookupValueFilterDto> Filters { get; set; }
    }

    public class LookupValueFilterDto
    {   
        public string Condition { get; set; }

        public IEnumerable<string> Roles { get; set; }
    }
}
