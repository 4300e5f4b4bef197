using System.Linq;
using Roam.Conditions;

namespace Roam.Data
{
    /// <summary>
    /// Helpers over parsed conditions.
    /// </summary>
    public static class ConditionExtensions
    {
        /// <summary>
        /// The condition itself when it is dynamic, the first dynamic child of a composite, or
        /// NullCondition; never null.
        /// </summary>
        public static ICondition AsDynamicCondition(this ICondition condition)
        {
            switch (condition)
            {
                case DynamicCondition dynamicCondition:
                    return dynamicCondition;
                case CompositeCondition compositeCondition:
                    return compositeCondition.Conditions.OfType<DynamicCondition>().FirstOrDefault() ?? Condition.NullCondition;
                default:
                    return Condition.NullCondition;
            }
        }
    }
}
