// Stands in for the two app members that the linked DTO files touch (LookupRequestDto.Create reads
// an AlvovexLookup; FileUpdateDto decodes with FromBase64ToByteArray), so the server can compile the
// app's DTO sources without the app itself.
using System;

namespace Roam.Data.Model
{
    public class AlvovexLookup
    {
        public string UniqueId { get; set; }
        public string Datasource { get; set; }
        public string Exclusion { get; set; }
        public string MandatoryFilter { get; set; }
    }
}

namespace Roam.Utils
{
    public static class StringExtensions
    {
        public static byte[] FromBase64ToByteArray(this string value) => Convert.FromBase64String(value);
    }
}
