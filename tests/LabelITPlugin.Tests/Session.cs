using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BIMVision;
using LabelITPlugin;
using StandInViewer;

namespace LabelITPlugin.Tests
{
    /// <summary>
    /// Test helper: the viewer stand-in started as the start program starts it, on a UI thread of
    /// its own, with an answerer for the modal windows the plug-in opens. Message boxes are
    /// recorded and answered (Yes when Confirm is set, else Cancel); any other modal window is handed to the
    /// next queued step.
    /// </summary>
    public sealed class Session
    {
        public ViewerWindow Window;
        public ViewerHost Host;
        public LabelITPluginMain Plugin;
        public List<string> Messages = new List<string>();
        public bool Confirm;

        public static void Run(Action<Session> test)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                var session = new Session();
                try
                {
                    session.Window = Program.Start(null);
                    session.Host = session.Window.Host;
                    session.Plugin = (LabelITPluginMain)session.Window.Plugin;
                    session.Window.Show();
                    test(session);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                finally
                {
                    session.Plugin?.OnUnload();
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                        form.Dispose();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }

        /// <summary>Reads a private field of a form, such as one of its controls.</summary>
        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>Clicks the viewer's toolbar button and returns the window it opens.</summary>
        public ProgressForm OpenMainForm()
        {
            ((ToolStripButton)Window.Toolbar.Items[0]).PerformClick();
            return Application.OpenForms.OfType<ProgressForm>().Single();
        }

        /// <summary>Selects the named objects in the viewer's object list.</summary>
        public void Select(params string[] names)
        {
            foreach (ListViewItem item in Window.ObjectList.Items)
                item.Selected = names.Contains(item.SubItems[2].Text);
        }

        public ViewerHost.ModelObject Find(string name)
        {
            return Host.Objects.Single(o => o.Name == name);
        }

        public string ColorOf(string name)
        {
            var item = Window.ObjectList.Items.Cast<ListViewItem>().Single(i => i.SubItems[2].Text == name);
            return item.SubItems[4].Text;
        }

        /// <summary>Clicks a button of a form, handing each modal window it opens to the next step.</summary>
        public void Click(Form form, string button, params Action<Form>[] steps)
        {
            Drive(() => Get<Button>(form, button).PerformClick(), steps);
        }

        public void Drive(Action action, params Action<Form>[] steps)
        {
            var queue = new Queue<Action<Form>>(steps);
            var seen = new HashSet<Form>();
            Exception failure = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !seen.Contains(f));
                    if (form == null)
                        return;
                    seen.Add(form);
                    form.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            if (form.GetType().FullName.StartsWith("System.Windows.Forms.MessageBox"))
                                Answer(form);
                            else if (queue.Count > 0)
                                queue.Dequeue()(form);
                            else
                                throw new InvalidOperationException("Unexpected window: " + form.Text);
                        }
                        catch (Exception ex)
                        {
                            failure = failure ?? ex;
                            form.Close();
                        }
                    }));
                };
                timer.Start();
                action();
            }
            if (failure != null)
                throw new Exception(failure.Message, failure);
            if (queue.Count > 0)
                throw new InvalidOperationException(queue.Count + " expected window(s) did not open");
        }

        private void Answer(Form box)
        {
            var text = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            Messages.Add(box.Text + ": " + text?.GetValue(box));
            box.DialogResult = Confirm ? DialogResult.Yes : DialogResult.Cancel;
        }

        /// <summary>Step that types a name into a name dialog and presses OK.</summary>
        public static Action<Form> EnterName(string name)
        {
            return dialog =>
            {
                Get<TextBox>(dialog, "txtName").Text = name;
                Get<Button>(dialog, "btnOK").PerformClick();
            };
        }

        /// <summary>Step that picks a column dialog's parameter and presses OK.</summary>
        public static Action<Form> Pick(string item)
        {
            return dialog =>
            {
                Get<ComboBox>(dialog, "cmbParameter").SelectedItem = item;
                Get<Button>(dialog, "btnOK").PerformClick();
            };
        }

        /// <summary>Step that fills AddConditionDialog and presses OK.</summary>
        public static Action<Form> Condition(string parameter, string op, string value)
        {
            return dialog =>
            {
                Get<ComboBox>(dialog, "cmbParameter").SelectedItem = parameter;
                Get<ComboBox>(dialog, "cmbOperator").SelectedItem = op;
                Get<ComboBox>(dialog, "cmbValue").Text = value;
                Get<Button>(dialog, "btnOK").PerformClick();
            };
        }

        /// <summary>Adds a label set and its labels as the user does in the plug-in's window.</summary>
        public ProgressForm MakeSet(string set, params string[] labels)
        {
            var form = OpenMainForm();
            Click(form, "btnAddLabelSet", EnterName(set));
            foreach (string label in labels)
                Click(form, "btnAdd", EnterName(label));
            return form;
        }

        /// <summary>Assigns a label to the named objects with the window's Assign button.</summary>
        public void Assign(ProgressForm form, string label, params string[] objects)
        {
            Select(objects);
            SelectLabels(form, label);
            Click(form, "btnAssign");
        }

        /// <summary>Selects the named rows of the form's label grid.</summary>
        public static void SelectLabels(ProgressForm form, params string[] labels)
        {
            var grid = Get<DataGridView>(form, "gridLabels");
            grid.ClearSelection();
            foreach (DataGridViewRow row in grid.Rows)
                row.Selected = row.Tag is LabelData label && labels.Contains(label.Name);
        }

        /// <summary>The grid's rows as "name|count|sums...".</summary>
        public static List<string> Rows(ProgressForm form)
        {
            var grid = Get<DataGridView>(form, "gridLabels");
            int sums = 2 + Get<LabelITPluginMain>(form, "plugin").SelectedSumParameters.Count;
            return grid.Rows.Cast<DataGridViewRow>()
                .Select(r => string.Join("|", Enumerable.Range(0, sums).Select(i => r.Cells[i].Value)))
                .ToList();
        }
    }
}
