/*
 * Delegate mapping a component record id to a sequence of strings.
 */
using System.Collections.Generic;

namespace Roam.Conditions
{
    public delegate IEnumerable<string> RollupProvider(string componentRecordId);
}
