/*
 * Modal dialog that lists the sum columns added to the label table and returns the one the user
 * chooses to remove.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LabelITPlugin
{
    /// <summary>
    /// Dialog for removing a column (parameter) from the grid
    /// </summary>
    public class RemoveColumnDialog : Form
    {
        private ComboBox cmbParameter;
        private Button btnOK;
        private Button btnCancel;
        private LabelITPluginMain plugin;

        /// <summary>
        /// Set only by a successful OK; otherwise null.
        /// </summary>
        public string SelectedParameter { get; private set; }

        public RemoveColumnDialog(LabelITPluginMain plugin)
        {
            this.plugin = plugin;
            InitializeComponents();
        }

        private string GetText(string key, string defaultValue = "")
        {
            return plugin.GetText(key, defaultValue);
        }

        private void InitializeComponents()
        {
            this.Text = GetText("remove_column_title", "Usuń Kolumnę Parametru");
            this.Size = new Size(420, 180);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            Label lblPrompt = new Label
            {
                Text = GetText("remove_column_prompt", "Wybierz kolumnę do usunięcia:"),
                Location = new Point(20, 25),
                Size = new Size(360, 20),
                AutoSize = false
            };

            cmbParameter = new ComboBox
            {
                Location = new Point(20, 50),
                Size = new Size(360, 21),
                DropDownStyle = ComboBoxStyle.DropDownList
            };

            // The columns are listed in the order they were added, the first one preselected.
            foreach (string param in plugin.SelectedSumParameters)
            {
                cmbParameter.Items.Add(param);
            }
            if (cmbParameter.Items.Count > 0)
                cmbParameter.SelectedIndex = 0;

            btnOK = new Button
            {
                Text = "OK",
                Location = new Point(170, 100),
                Size = new Size(100, 35),
                DialogResult = DialogResult.OK
            };
            btnOK.Click += BtnOK_Click;

            btnCancel = new Button
            {
                Text = "Anuluj",
                Location = new Point(280, 100),
                Size = new Size(100, 35),
                DialogResult = DialogResult.Cancel
            };

            this.Controls.AddRange(new Control[] { lblPrompt, cmbParameter, btnOK, btnCancel });
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// With no column chosen a warning shows and None keeps the dialog open.
        /// </summary>
        private void BtnOK_Click(object sender, EventArgs e)
        {
            if (cmbParameter.SelectedItem != null)
            {
                SelectedParameter = cmbParameter.SelectedItem.ToString();
            }
            else
            {
                MessageBox.Show(GetText("msg_select_parameter", "Wybierz parametr."), GetText("msg_error", "Błąd"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.DialogResult = DialogResult.None;
            }
        }
    }
}
