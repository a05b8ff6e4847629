/*
 * Modal dialog that builds one rule condition: the parameter (the bracketed object fields and the
 * model's parameters), the operator and the value, which can be typed or picked from the values
 * the model holds for the chosen parameter. Given a condition, it starts from that condition's
 * fields; the result is always a new RuleCondition.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LabelITPlugin
{
    /// <summary>
    /// Dialog for adding or editing a condition of an assignment rule
    /// </summary>
    public class AddConditionDialog : Form
    {
        private ComboBox cmbParameter;
        private ComboBox cmbOperator;
        private ComboBox cmbValue;
        private Button btnOK;
        private Button btnCancel;
        private LabelITPluginMain plugin;

        /// <summary>
        /// Operators in the order of the operator box's items.
        /// </summary>
        private readonly RuleOperator[] operators = (RuleOperator[])Enum.GetValues(typeof(RuleOperator));

        /// <summary>
        /// Set only by a successful OK; otherwise null.
        /// </summary>
        public RuleCondition Condition { get; private set; }

        public AddConditionDialog(LabelITPluginMain plugin) : this(plugin, null)
        {
        }

        public AddConditionDialog(LabelITPluginMain plugin, RuleCondition condition)
        {
            this.plugin = plugin;
            InitializeComponents(condition);
        }

        private string GetText(string key, string defaultValue = "")
        {
            return plugin.GetText(key, defaultValue);
        }

        private void InitializeComponents(RuleCondition condition)
        {
            this.Text = condition == null
                ? GetText("add_condition_title", "Dodaj Warunek")
                : GetText("edit_condition_title", "Edytuj Warunek");
            this.Size = new Size(420, 250);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            Label lblParameter = new Label
            {
                Text = GetText("add_condition_prompt_parameter", "Parametr:"),
                Location = new Point(20, 25),
                Size = new Size(100, 20)
            };

            // Nothing is preselected for a new condition, so OK without a choice is refused.
            cmbParameter = new ComboBox
            {
                Location = new Point(130, 22),
                Size = new Size(250, 21),
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            foreach (string param in plugin.GetAvailableNumericParameters())
            {
                cmbParameter.Items.Add(param);
            }
            cmbParameter.SelectedIndexChanged += CmbParameter_SelectedIndexChanged;

            Label lblOperator = new Label
            {
                Text = GetText("add_condition_prompt_operator", "Operator:"),
                Location = new Point(20, 65),
                Size = new Size(100, 20)
            };

            cmbOperator = new ComboBox
            {
                Location = new Point(130, 62),
                Size = new Size(250, 21),
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            foreach (RuleOperator op in operators)
            {
                cmbOperator.Items.Add(EditRuleDialog.GetOperatorText(op));
            }
            cmbOperator.SelectedIndex = 0;

            Label lblValue = new Label
            {
                Text = GetText("add_condition_prompt_value", "Wartość:"),
                Location = new Point(20, 105),
                Size = new Size(100, 20)
            };

            // DropDown style lets the user type a value or pick one of the model's values.
            cmbValue = new ComboBox
            {
                Location = new Point(130, 102),
                Size = new Size(250, 21),
                DropDownStyle = ComboBoxStyle.DropDown
            };

            btnOK = new Button
            {
                Text = GetText("btn_ok", "OK"),
                Location = new Point(170, 160),
                Size = new Size(100, 35),
                DialogResult = DialogResult.OK
            };
            btnOK.Click += BtnOK_Click;

            btnCancel = new Button
            {
                Text = GetText("btn_cancel", "Anuluj"),
                Location = new Point(280, 160),
                Size = new Size(100, 35),
                DialogResult = DialogResult.Cancel
            };

            if (condition != null)
            {
                cmbParameter.SelectedItem = condition.ParameterName;
                cmbOperator.SelectedIndex = Array.IndexOf(operators, condition.Operator);
                cmbValue.Text = condition.Value;
            }

            this.Controls.AddRange(new Control[] { lblParameter, cmbParameter, lblOperator, cmbOperator, lblValue, cmbValue, btnOK, btnCancel });
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// Offers the values that the model's objects hold for the chosen parameter; the typed
        /// text is kept.
        /// </summary>
        private void CmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            string typed = cmbValue.Text;
            cmbValue.Items.Clear();
            foreach (string value in plugin.GetUniqueParameterValues(cmbParameter.SelectedItem.ToString()))
            {
                cmbValue.Items.Add(value);
            }
            cmbValue.Text = typed;
        }

        /// <summary>
        /// A condition needs a parameter; without one a warning shows and None keeps the dialog
        /// open.
        /// </summary>
        private void BtnOK_Click(object sender, EventArgs e)
        {
            if (cmbParameter.SelectedItem == null)
            {
                MessageBox.Show(GetText("msg_select_parameter", "Wybierz parametr."), GetText("msg_error", "Błąd"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.DialogResult = DialogResult.None;
                return;
            }

            Condition = new RuleCondition
            {
                ParameterName = cmbParameter.SelectedItem.ToString(),
                Operator = operators[cmbOperator.SelectedIndex],
                Value = cmbValue.Text.Trim()
            };
        }
    }
}
