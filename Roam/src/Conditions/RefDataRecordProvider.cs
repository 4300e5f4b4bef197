/*
 * Delegate returning reference data records for a record id, list id and id set.
 */
using Roam.Data.Model;
using System.Collections.Generic;

namespace Roam.Conditions
{
    public delegate IEnumerable<AlvovexRefDataRecord> RefDataRecordProvider(string recordId, string listId, IEnumerable<string> ids);
}
