/*
 * Checks the rule engine directly by building AssignmentRule objects and calling CountRuleMatches
 * and ApplyRules on the same 10-object model. It also checks how the rule and condition dialogs
 * refuse incomplete input, and the limits of the demo build. Dialog tests use the same Session
 * helpers as the job tests, so expected refusals appear in Messages in the order they are raised.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static LabelITPlugin.Tests.Session;

namespace LabelITPlugin.Tests
{
    /// <summary>The rules, limits and refusals that the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Conditions are kept in the order given. An object matches only when all of them hold.
        /// </summary>
        private static AssignmentRule Rule(string label, params (string parameter, RuleOperator op, string value)[] conditions)
        {
            return new AssignmentRule
            {
                TargetLabel = label,
                Conditions = conditions.Select(c => new RuleCondition { ParameterName = c.parameter, Operator = c.op, Value = c.value }).ToList()
            };
        }

        /// <summary>
        /// Text operators ignore case, so "wall 01" and "ifcw" still match. Numeric operators
        /// compare as numbers: GreaterThan 10 gives 3 and GreaterOrEqual gives 4, so exactly one
        /// object has Area 10.
        /// </summary>
        [Theory]
        [InlineData("[Name]", RuleOperator.Equals, "wall 01", 1)]
        [InlineData("[Description]", RuleOperator.NotEquals, "PARTITION", 9)]
        [InlineData("[Name]", RuleOperator.Contains, "DOOR", 2)]
        [InlineData("[IFC Entity]", RuleOperator.StartsWith, "ifcw", 5)]
        [InlineData("[Description]", RuleOperator.EndsWith, "WINDOW", 2)]
        [InlineData("Material", RuleOperator.NotEquals, "Concrete", 1)]
        [InlineData("Area", RuleOperator.GreaterThan, "10", 3)]
        [InlineData("Area", RuleOperator.GreaterOrEqual, "10", 4)]
        [InlineData("Area", RuleOperator.LessThan, "1.5", 2)]
        [InlineData("Area", RuleOperator.LessOrEqual, "1.89", 3)]
        [InlineData("FireRating", RuleOperator.GreaterThan, "10", 0)]
        public void ConditionsCompareTextWithoutCaseAndNumbersAsNumbers(string parameter, RuleOperator op, string value, int matches)
        {
            // No label set is made here, so counting matches does not depend on the target label
            // existing.
            Run(s => Assert.Equal(matches, s.Plugin.CountRuleMatches(Rule("L", (parameter, op, value)))));
        }

        [Fact]
        public void RulesNeedAllConditionsAndAnExistingLabel()
        {
            Run(s =>
            {
                s.MakeSet("S", "Walls", "External");
                var external = Rule("External", ("IsExternal", RuleOperator.Equals, "TRUE"), ("[IFC Entity]", RuleOperator.Equals, "IfcWall"));
                // Both conditions must hold, which leaves 2 external walls.
                Assert.Equal(2, s.Plugin.CountRuleMatches(external));
                // A rule whose target label is not in the current set assigns nothing.
                Assert.Equal(0, s.Plugin.ApplyRules(new List<AssignmentRule> { Rule("Missing", ("[IFC Entity]", RuleOperator.Equals, "IfcWall")) }));

                Assert.Equal(2, s.Plugin.ApplyRules(new List<AssignmentRule> { external }));
                var walls = Rule("Walls", ("[IFC Entity]", RuleOperator.Equals, "IfcWall"));
                // With Walls listed first, the call returns 1, and the first three objects, the
                // two external walls among them, end up labelled Walls rather than External.
                Assert.Equal(1, s.Plugin.ApplyRules(new List<AssignmentRule> { walls, external }));
                var labels = s.Plugin.GetCurrentLabelSet().ElementLabels;
                Assert.Equal(new[] { "Walls", "Walls", "Walls" }, s.Host.Objects.Take(3).Select(o => labels[o.Guid]));
            });
        }

        [Fact]
        public void DialogsRefuseIncompleteInput()
        {
            Run(s =>
            {
                var form = s.OpenMainForm();
                // Without a label set, neither rule assignment nor adding labels is available.
                Assert.False(Get<Button>(form, "btnAutoAssign").Enabled);
                Assert.False(Get<Button>(form, "btnAdd").Enabled);

                s.Click(form, "btnAddLabelSet", EnterName("S"));
                // The label is added through the plug-in directly, so no name dialog opens.
                s.Plugin.AddLabel("Walls", Color.Red);
                s.Click(form, "btnAutoAssign",
                    rule =>
                    {
                        // OK with no conditions raises the first error, and Add Condition then
                        // opens the condition step.
                        Get<Button>(rule, "btnOK").PerformClick();
                        Get<Button>(rule, "btnAddCondition").PerformClick();
                        // A condition alone is not enough: without a target label, OK is refused,
                        // the dialog stays open and is cancelled.
                        Get<Button>(rule, "btnOK").PerformClick();
                        Assert.True(rule.Visible);
                        Get<Button>(rule, "btnCancel").PerformClick();
                    },
                    condition =>
                    {
                        // OK with no parameter chosen is refused, and the dialog stays open until
                        // the fields are filled.
                        Get<Button>(condition, "btnOK").PerformClick();
                        Assert.True(condition.Visible);
                        Condition("[Name]", "=", "Wall 01")(condition);
                    });
                Assert.Equal(new[]
                {
                    "Błąd: Dodaj co najmniej jeden warunek.",
                    "Błąd: Wybierz parametr.",
                    "Błąd: Wybierz etykietę docelową."
                }, s.Messages);
                // The rule dialog was cancelled, so no object got a label.
                Assert.Empty(s.Plugin.GetCurrentLabelSet().ElementLabels);
            });
        }

        [Fact]
        public void DemoLimitsLabelsExportAndImport()
        {
            Run(s =>
            {
                var form = s.MakeSet("S", "A", "B", "C", "D", "E");
                // A sixth label is refused with the demo message, and no name dialog opens.
                s.Click(form, "btnAdd");
                Assert.StartsWith("Wersja demonstracyjna: Wersja demonstracyjna ogranicza liczbę etykiet do 5", s.Messages.Last());

                string path = Path.GetTempFileName();
                s.Drive(() => s.Plugin.ExportToCSV(path));
                var lines = File.ReadAllLines(path);
                int header = System.Array.IndexOf(lines, "Name,R,G,B");
                // The exported label section, from its "Name,R,G,B" header to the first blank
                // line, holds only 2 rows in the demo build.
                Assert.Equal(2, lines.Skip(header + 1).TakeWhile(l => l.Length > 0).Count());

                // A second set is made first, so importing would exceed the demo maximum of 2 sets
                // and is refused.
                s.Click(form, "btnAddLabelSet", EnterName("T"));
                s.Drive(() => s.Plugin.ImportFromCSV(path));
                File.Delete(path);
                Assert.StartsWith("Wersja demonstracyjna: W wersji demonstracyjnej posiadasz już maksymalną liczbę zestawów (2)", s.Messages.Last());
            });
        }
    }
}
