/*
 * Holds a TorbetecId together with a HierarchyPath string, with no behaviour.
 */
namespace Roam.Data.Model
{
    public class RecordHierarchyPath
    {
        public string TorbetecId { get; set; }
        public string HierarchyPath { get; set; }
    }
}
