/*
 * The comparisons a rule condition can make between an element's parameter value and the
 * condition's value: five text operators and four numeric ones.
 */
namespace LabelITPlugin
{
    /// <summary>
    /// Operator of a RuleCondition, evaluated by LabelITPluginMain.EvaluateRule
    /// </summary>
    public enum RuleOperator
    {
        Equals,
        NotEquals,
        Contains,
        StartsWith,
        EndsWith,
        GreaterThan,
        LessThan,
        GreaterOrEqual,
        LessOrEqual
    }
}
