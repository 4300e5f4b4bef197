// Part of the Roam server stand-in: the search criteria of the list endpoint, as the app's
// SearchService sends them ("value", "in=(a,b)", "contains=text", "gte=..." and "lte=...").
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RoamServer
{
    public static class Search
    {
        public static bool Matches(JToken value, string criterion)
        {
            var parts = criterion.Split('=', 2);
            var op = parts.Length == 2 && parts[0] is "in" or "contains" or "gte" or "lte" ? parts[0] : null;
            var wanted = op == null ? criterion : parts[1];
            if (wanted.Length == 0)
            {
                return true;
            }
            var raw = RoamData.Raw(value).ToArray();
            var display = RoamData.Display(value) ?? "";
            switch (op)
            {
                case "in":
                    return wanted.Trim('(', ')').Split(',').Any(raw.Contains);
                case "contains":
                    return display.Contains(wanted, StringComparison.OrdinalIgnoreCase) || raw.Any(r => r.Contains(wanted, StringComparison.OrdinalIgnoreCase));
                case "gte":
                    return raw.Any(r => Compare(Comparable(r, value), wanted) >= 0);
                case "lte":
                    return raw.Any(r => Compare(Comparable(r, value), wanted) <= 0);
                default:
                    // A time is searched by hours and minutes only.
                    return raw.Contains(wanted, StringComparer.OrdinalIgnoreCase) || display.Equals(wanted, StringComparison.OrdinalIgnoreCase)
                        || Comparable(display, value).StartsWith(wanted + ":");
            }
        }

        // A date or time compares by its display value ("yyyy-MM-dd", "HH:mm:ss").
        private static string Comparable(string raw, JToken value) => (string)(value as JObject)?["displayValue"] ?? raw;

        private static int Compare(string left, string right) =>
            double.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out var a) && double.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out var b)
                ? a.CompareTo(b)
                : string.CompareOrdinal(left, right);
    }
}
