/*
 * Right-hand operand that can also carry a recursion attribute, read from a nested Recurse
 * element, which switches DynamicCondition to a hierarchy match.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Roam.Utils;

namespace Roam.Conditions
{
    public class ConditionRhs : ConditionOperand
    {
        public string RecurseAttribute { get; }
        public bool IsRecursive => !RecurseAttribute.IsNullOrWhiteSpace();

        public ConditionRhs(string value, string recurseAttribute) : base(value)
        {
            RecurseAttribute = recurseAttribute;
        }

        internal static ConditionRhs FromXml(XElement childCondition)
        {
            // The element must have an rhs attribute, because its Value is read without a null
            // check.
            string value = childCondition.Attribute("rhs").Value;
            string recurseAttribute = GetInnerRecursiveAttribute(childCondition);
            return new ConditionRhs(value, recurseAttribute);
        }

        private static string GetInnerRecursiveAttribute(XElement condition)
        {
            // Only the first descendant is checked. For example, <X rhs=".FORMFIELD_F1"><Recurse
            // attrib="a"/></X> gives "a", while a Recurse element that is not first is ignored.
            XElement descendant = condition.Descendants().FirstOrDefault();
            if (descendant == null)
            {
                return null;
            }
            if (descendant.Name != "Recurse")
            {
                return null;
            }
            XAttribute attrib = descendant.Attribute("attrib");
            return attrib?.Value;
        }
    }
}
