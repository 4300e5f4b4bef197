using Roam.Data.Model;

namespace Roam.Conditions
{
    /// <summary>
    /// Finds the record a dynamic condition filters against, from the id of the record being edited.
    /// </summary>
    public delegate AlvovexRecord AlvovexRecordProvider(string recordId);
}
