namespace Roam.Conditions
{
    /// <summary>
    /// Operator of a condition, read from its "op" attribute.
    /// </summary>
    public enum ConditionOperator
    {
        None,
        Eq,
        Ne,
        And,
        Or,
        In,
        Contains
    }
}
