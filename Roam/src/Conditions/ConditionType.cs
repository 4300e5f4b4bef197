/*
 * Kinds of condition; None is the enum's default zero value.
 */
namespace Roam.Conditions
{
    public enum ConditionType
    {
        None,
        Object,
        Attrib,
        Text,
        Int,
        Double,
        Date,
        Lookup
    }
}
