/*
 * Drives the plug-in through its own window the way a user does, one job per test, each inside
 * Session.Run on a separate UI thread. A test opens ProgressForm from the toolbar or through
 * MakeSet, then presses its buttons with Click or Drive. Each modal dialog a click opens goes to
 * the next queued step lambda, while message boxes are recorded in Messages and answered Yes only
 * when Confirm is set. Results are read from several places: the grid through Rows
 * ("name|count|sums"), the colour column of the viewer's object list, the host's object
 * visibility, selection and zoom, and the set names the plug-in reports.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static LabelITPlugin.Tests.Session;

namespace LabelITPlugin.Tests
{
    /// <summary>One test per job of the plug-in, run through its window as a user runs it.</summary>
    public class JobTests
    {
        [Fact]
        public void ToolbarButtonOpensWindowThatCountsTheModel()
        {
            Run(s =>
            {
                var form = s.OpenMainForm();
                // Before any label set exists, the grid holds a single placeholder row with "-" as
                // its count.
                Assert.Equal(new[] { "<brak>|-" }, Rows(form));
                s.Click(form, "btnAddLabelSet", EnterName("Walls"));
                // Once a set exists, the only row is the unlabelled one, and it counts all 10
                // model objects.
                Assert.Equal(new[] { "<brak etykiety>|10" }, Rows(form));
            });
        }

        [Fact]
        public void ClosingTheViewerUnloadsThePlugin()
        {
            Run(s =>
            {
                var form = s.MakeSet("U", "Done");
                // Closing the viewer must dispose the plug-in's form and drop the set made in this
                // session.
                s.Window.Close();
                Assert.True(form.IsDisposed);
                Assert.DoesNotContain("U", s.Plugin.GetLabelSetNames());
            });
        }

        [Fact]
        public void DemoMakesTwoOwnSetsAndKeepsTheDefaultOne()
        {
            Run(s =>
            {
                var form = s.MakeSet("A");
                s.Click(form, "btnAddLabelSet", EnterName("B"));
                // No step is queued here, so if a name dialog opened, Drive would throw
                // "Unexpected window". The demo limit must show a message box instead.
                s.Click(form, "btnAddLabelSet");
                Assert.StartsWith("Wersja demonstracyjna", s.Messages.Single());
                Assert.Equal(new[] { "<none>", "A", "B" }, s.Plugin.GetLabelSetNames());

                var sets = Get<ComboBox>(form, "cmbLabelSet");
                sets.SelectedItem = "<none>";
                // Confirm is still false, so any confirmation box is answered Cancel. Either way
                // the default set must survive.
                s.Click(form, "btnDeleteLabelSet");
                Assert.Contains("<none>", s.Plugin.GetLabelSetNames());

                sets.SelectedItem = "A";
                // From here on, confirmation boxes are answered Yes, so the delete goes ahead.
                s.Confirm = true;
                s.Click(form, "btnDeleteLabelSet");
                Assert.Equal(new[] { "<none>", "B" }, s.Plugin.GetLabelSetNames());
            });
        }

        [Fact]
        public void LabelsAreAddedAndRemovedInTheWindow()
        {
            Run(s =>
            {
                var form = s.MakeSet("S", "Walls", "Doors");
                s.Click(form, "btnAdd", dialog =>
                {
                    Get<TextBox>(dialog, "txtName").Text = "  ";
                    // A name made only of spaces is refused: pressing OK leaves the dialog open,
                    // and Cancel then closes it without adding a label.
                    Get<Button>(dialog, "btnOK").PerformClick();
                    Assert.True(dialog.Visible);
                    Get<Button>(dialog, "btnCancel").PerformClick();
                });
                // Doors is listed before Walls even though it was added second, and the unlabelled
                // row comes last.
                Assert.Equal(new[] { "Doors|0", "Walls|0", "<brak etykiety>|10" }, Rows(form));

                SelectLabels(form, "Doors");
                s.Confirm = true;
                s.Click(form, "btnRemove");
                Assert.Equal(new[] { "Walls|0", "<brak etykiety>|10" }, Rows(form));
            });
        }

        [Fact]
        public void LabelIsAssignedToTheViewersSelectionByHand()
        {
            Run(s =>
            {
                var form = s.MakeSet("S", "Walls");
                // Assign selects the objects in the viewer's list, selects the label's grid row
                // and presses Assign.
                s.Assign(form, "Walls", "Wall 01", "Wall 02");
                Assert.Equal(new[] { "Walls|2", "<brak etykiety>|8" }, Rows(form));
                // ColorOf reads the object list's colour column. Labelled objects show 0,0,255,
                // and unlabelled ones stay 255,255,255.
                Assert.Equal("0,0,255", s.ColorOf("Wall 02"));
                Assert.Equal("255,255,255", s.ColorOf("Wall 03"));

                s.Select("Wall 01");
                // Only the selected object loses its label, so Walls drops from 2 to 1 and the
                // unlabelled count rises from 8 to 9.
                s.Click(form, "btnRemoveLabel");
                Assert.Equal(new[] { "Walls|1", "<brak etykiety>|9" }, Rows(form));
            });
        }

        [Fact]
        public void ContextMenuAssignsALabelToTheSelection()
        {
            Run(s =>
            {
                var form = s.MakeSet("S", "Doors", "Walls");
                // With no object selected, no menu entries are built.
                Assert.Equal(0, s.Window.BuildContextMenu());

                s.Select("Door 01");
                Assert.Equal(1, s.Window.BuildContextMenu());
                // The single entry is named after the current set, and its submenu lists that
                // set's labels.
                var menu = (ToolStripMenuItem)s.Window.ObjectList.ContextMenuStrip.Items[0];
                Assert.Equal("S", menu.Text);
                Assert.Equal(new[] { "Doors", "Walls" }, menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                // The click runs inside Drive so that any message box it raises is answered
                // instead of blocking the test.
                s.Drive(() => menu.DropDownItems[0].PerformClick());

                Assert.Equal("0,0,255", s.ColorOf("Door 01"));
                Assert.Contains("Doors|1", Rows(form));
            });
        }

        [Fact]
        public void RuleMadeOfConditionsAssignsTheLabelToMatchingObjectsOnly()
        {
            Run(s =>
            {
                var form = s.MakeSet("S", "External");
                // Steps are used in the order windows open. The rule dialog comes first, its two
                // Add Condition clicks take the next two condition steps, and its Edit click takes
                // the last one.
                s.Click(form, "btnAutoAssign",
                    rule =>
                    {
                        Get<Button>(rule, "btnAddCondition").PerformClick();
                        Get<Button>(rule, "btnAddCondition").PerformClick();
                        var grid = Get<DataGridView>(rule, "gridConditions");
                        // Before the edit, only objects that are external and whose entity starts
                        // with IfcWall match, which gives 2.
                        Assert.EndsWith(": 2", Get<Label>(rule, "lblElementCount").Text);
                        grid.Rows[1].Selected = true;
                        Get<Button>(rule, "btnEditCondition").PerformClick();
                        // The edited second row now reads parameter, operator and value as set by
                        // the last step.
                        Assert.Equal("[IFC Entity]|=|IfcWindow", string.Join("|", grid.Rows[1].Cells.Cast<DataGridViewCell>().Select(c => c.Value)));
                        Get<ComboBox>(rule, "cmbLabel").SelectedItem = "External";
                        Get<Button>(rule, "btnOK").PerformClick();
                    },
                    Condition("IsExternal", "=", "TRUE"),
                    Condition("[IFC Entity]", "zaczyna się od", "IfcWall"),
                    condition =>
                    {
                        // The edit dialog opens prefilled from the selected row, and its value
                        // list offers IfcWindow from the model.
                        Assert.Equal("[IFC Entity]", Get<ComboBox>(condition, "cmbParameter").SelectedItem);
                        Assert.Equal("zaczyna się od", Get<ComboBox>(condition, "cmbOperator").SelectedItem);
                        Assert.Contains("IfcWindow", Get<ComboBox>(condition, "cmbValue").Items.Cast<string>());
                        Condition("[IFC Entity]", "=", "IfcWindow")(condition);
                    });

                // After the edit, the rule matches 2 external windows. Walls are no longer
                // targeted, so Wall 01 keeps the unlabelled colour.
                Assert.Equal("Sukces: Przypisano etykiety do 2 elementów.", s.Messages.Single());
                Assert.Equal("0,0,255", s.ColorOf("Window 02"));
                Assert.Equal("255,255,255", s.ColorOf("Wall 01"));
                Assert.Contains("External|2", Rows(form));
            });
        }

        [Fact]
        public void LabelsShowHideAndSelectTheirObjects()
        {
            Run(s =>
            {
                var form = s.MakeSet("S", "Walls");
                s.Assign(form, "Walls", "Wall 01", "Wall 03");
                // Called with no names, Select clears the viewer's selection.
                s.Select();

                s.Click(form, "btnHideAll");
                Assert.All(s.Host.Objects, o => Assert.False(o.Visible));
                s.Click(form, "btnShowAll");
                Assert.All(s.Host.Objects, o => Assert.True(o.Visible));

                var grid = Get<DataGridView>(form, "gridLabels");
                int column = grid.Columns["colVisibility"].Index;
                // Setting a cell's Value in code does not raise CellContentClick, so the private
                // handler is invoked directly with that cell's coordinates.
                grid.Rows[0].Cells[column].Value = false;
                typeof(ProgressForm).GetMethod("GridLabels_CellContentClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(form, new object[] { grid, new DataGridViewCellEventArgs(column, 0) });
                // Only objects carrying the Walls label (row 0) are hidden.
                Assert.Equal(new[] { "Wall 01", "Wall 03" }, s.Host.Objects.Where(o => !o.Visible).Select(o => o.Name));

                SelectLabels(form, "Walls");
                s.Click(form, "btnSelectInModel");
                var walls = new[] { s.Find("Wall 01").Id, s.Find("Wall 03").Id };
                // Select in Model both selects and zooms to the label's objects, in model order.
                Assert.Equal(walls, s.Host.Selection);
                Assert.Equal(walls, s.Host.Zoomed);
                Assert.Equal("0,0,255", s.ColorOf("Wall 03"));
            });
        }

        [Fact]
        public void SumColumnsAreAddedExportedAndRemoved()
        {
            Run(s =>
            {
                var form = s.MakeSet("S", "Walls");
                // With no sum columns, Remove Column shows an information box and opens no picker.
                s.Click(form, "btnRemoveColumn");
                Assert.Equal("Informacja: Brak kolumn do usunięcia.", s.Messages.Single());

                s.Assign(form, "Walls", "Wall 01", "Wall 02");
                s.Click(form, "btnAddColumn", Pick("Area"));
                s.Click(form, "btnAddColumn", Pick("Volume"));
                // Adding Volume a second time is refused with an information box, so only two sum
                // columns exist.
                s.Click(form, "btnAddColumn", Pick("Volume"));
                Assert.Equal("Informacja: Ten parametr został już dodany.", s.Messages.Last());
                // Sums are formatted with "F2" in the current culture, so the expected text is
                // built the same way.
                Assert.Equal("Walls|2|" + 22.5.ToString("F2") + "|" + 5.6.ToString("F2"), Rows(form)[0]);

                string path = Path.GetTempFileName();
                // ExportTableToCSV is private, so it is invoked by reflection inside Drive, where
                // its message boxes get answered.
                s.Drive(() => typeof(ProgressForm).GetMethod("ExportTableToCSV", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { path }));
                Assert.Contains("Walls", File.ReadAllText(path));
                File.Delete(path);

                s.Click(form, "btnRemoveColumn", Pick("Area"));
                // Rows sizes itself from SelectedSumParameters (2 + count), so the row narrows as
                // Area goes.
                Assert.Equal(new[] { "Volume" }, s.Plugin.SelectedSumParameters);
                Assert.Equal("Walls|2|" + 5.6.ToString("F2"), Rows(form)[0]);
            });
        }

        [Fact]
        public void LabellingRoundTripsThroughCsv()
        {
            Run(s =>
            {
                // A label name with a comma and quotes checks that CSV quoting survives export and
                // import.
                var form = s.MakeSet("S", "Walls, \"outer\"");
                s.Assign(form, "Walls, \"outer\"", "Wall 03");
                string path = Path.GetTempFileName();
                s.Drive(() => s.Plugin.ExportToCSV(path));

                s.Confirm = true;
                s.Click(form, "btnDeleteLabelSet");
                // Deleting the set returns Wall 03 to a colour whose green channel is 255, which
                // the assigned 0,0,255 does not have.
                Assert.Equal(255, s.Find("Wall 03").Color.Value.g);
                s.Drive(() => s.Plugin.ImportFromCSV(path));
                File.Delete(path);

                Assert.Equal(new[] { "<none>", "S" }, s.Plugin.GetLabelSetNames());
                // The imported set is not current until switched to.
                s.Plugin.SwitchLabelSet("S");
                var set = s.Plugin.GetCurrentLabelSet();
                // Labels are keyed by object Guid, and the exact name with its comma and quotes
                // must come back.
                Assert.Equal("Walls, \"outer\"", set.ElementLabels[s.Find("Wall 03").Guid]);
                Assert.Equal("0,0,255", s.ColorOf("Wall 03"));
            });
        }
    }
}
