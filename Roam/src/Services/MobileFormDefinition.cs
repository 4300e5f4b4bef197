/*
 * Holds one downloaded form definition with its hash. ShouldUpdate compares that hash with the
 * stored hashes to decide whether the form needs saving again, and Comparer treats two definitions
 * with the same FormId as equal.
 */
using System.Collections.Generic;
using Roam.Utils;

namespace Roam.Services
{
    internal class MobileFormDefinition
    {
        public string FormId { get; set; }

        public bool IsSubform { get; set; }

        public bool AllowAddNew { get; set; }

        public string FormHash { get; set; }

        public string Definition { get; set; }

        public bool ShouldUpdate(IDictionary<string, string> existingFormHashes)
        {
            // A missing or blank stored hash, or one that differs, means an update is needed. For
            // example, stored "a1" against FormHash "b2" gives true.
            var hash = existingFormHashes.GetValueOrDefault(FormId);
            return hash.IsNullOrWhiteSpace() || hash != FormHash;
        }

        public static FormIdComparer Comparer = new FormIdComparer();
        public class FormIdComparer : IEqualityComparer<MobileFormDefinition>
        {
            public bool Equals(MobileFormDefinition x, MobileFormDefinition y)
            {
                // A null argument is never equal to anything, including another null.
                return x != null && y != null && x.FormId == y.FormId;
            }

            public int GetHashCode(MobileFormDefinition obj)
            {
                return obj.FormId.GetHashCode();
            }
        }
    }
}
