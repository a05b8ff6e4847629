/*
 * Stores a rule's conditions, which must all hold, and the name of the label to assign, and turns
 * them into a short display text. Conditions starts as an empty list, so it is never null unless
 * replaced.
 */
using System.Collections.Generic;

namespace LabelITPlugin
{
    /// <summary>
    /// Represents an assignment rule that assigns a label when conditions are met
    /// </summary>
    public class AssignmentRule
    {
        /// <summary>List of conditions that must be met (AND logic)</summary>
        public List<RuleCondition> Conditions { get; set; } = new List<RuleCondition>();

        /// <summary>Target label to assign when conditions are met</summary>
        public string TargetLabel { get; set; }

        /// <summary>
        /// Get human-readable description of rule
        /// </summary>
        public string GetDescription()
        {
            // A rule with no conditions describes itself as an empty string.
            if (Conditions.Count == 0)
                return "";

            // One condition with ParameterName "Height", GreaterThan and Value 3 gives "Height >
            // 3". Three conditions give "3 warunków".
            if (Conditions.Count == 1)
            {
                var cond = Conditions[0];
                return $"{cond.ParameterName} {GetOperatorText(cond.Operator)} {cond.Value}";
            }
            else
            {
                return $"{Conditions.Count} warunków";
            }
        }

        /// <summary>
        /// Operator words are fixed Polish text, and any unlisted value shows as "=".
        /// </summary>
        private string GetOperatorText(RuleOperator op)
        {
            switch (op)
            {
                case RuleOperator.Equals: return "=";
                case RuleOperator.NotEquals: return "!=";
                case RuleOperator.Contains: return "zawiera";
                case RuleOperator.StartsWith: return "zaczyna się od";
                case RuleOperator.EndsWith: return "kończy się na";
                case RuleOperator.GreaterThan: return ">";
                case RuleOperator.LessThan: return "<";
                case RuleOperator.GreaterOrEqual: return ">=";
                case RuleOperator.LessOrEqual: return "<=";
                default: return "=";
            }
        }
    }
}
