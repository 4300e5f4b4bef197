/*
 * Left-hand operand of a leaf condition; ConditionOperand does all of its parsing.
 */
namespace Roam.Conditions
{
    public class ConditionLhs : ConditionOperand
    {
        public ConditionLhs(string value) : base(value)
        { 
        }
    }
}
