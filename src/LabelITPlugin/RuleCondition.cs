/*
 * One condition of an AssignmentRule: the parameter to read from an element, the operator and
 * the value to compare it with, kept as text.
 */
namespace LabelITPlugin
{
    /// <summary>
    /// Represents a single condition of an assignment rule
    /// </summary>
    public class RuleCondition
    {
        /// <summary>Parameter name, or one of the bracketed object fields such as "[Name]"</summary>
        public string ParameterName { get; set; }

        /// <summary>Comparison made between the element's value and Value</summary>
        public RuleOperator Operator { get; set; }

        /// <summary>Value compared with the element's parameter value</summary>
        public string Value { get; set; }
    }
}
