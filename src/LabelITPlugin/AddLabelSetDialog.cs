/*
 * Four modal dialogs collect input for the plugin: a label-set name, an assignment rule built from
 * conditions and a target label, a label name with a colour, and a numeric parameter for a new
 * grid column. Each takes the plugin object and fetches its captions through the plugin's GetText,
 * passing Polish text as the fallback. Results are exposed as read-only properties that the OK
 * handler fills. Every OK handler validates first and sets DialogResult to None to keep the dialog
 * open when input is missing. The rule dialog edits one AssignmentRule in place, mirrors its
 * conditions into the grid row by row and asks the plugin how many elements match after each
 * change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LabelITPlugin
{
    /// <summary>
    /// Dialog for adding a new label set
    /// </summary>
    public class AddLabelSetDialog : Form
    {
        private TextBox txtName;
        private Button btnOK;
        private Button btnCancel;
        private LabelITPluginMain plugin;

        /// <summary>
        /// Holds the trimmed name and is set only when OK passes validation, so it stays null after
        /// Cancel or closing the window.
        /// </summary>
        public string LabelSetName { get; private set; }

        public AddLabelSetDialog(LabelITPluginMain plugin)
        {
            this.plugin = plugin;
            InitializeComponents();
        }

        /// <summary>
        /// Passes the key and this dialog's fallback caption to the plugin's lookup, so each
        /// caption below carries its own Polish default.
        /// </summary>
        private string GetText(string key, string defaultValue = "")
        {
            return plugin.GetText(key, defaultValue);
        }

        private void InitializeComponents()
        {
            this.Text = GetText("add_labelset_title", "Dodaj Nowy Zestaw Etykiet");
            this.Size = new Size(380, 160);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            Label lblPrompt = new Label
            {
                Text = GetText("add_labelset_prompt_name", "Nazwa zestawu:"),
                Location = new Point(20, 25),
                Size = new Size(110, 20)
            };

            txtName = new TextBox
            {
                Location = new Point(140, 22),
                Size = new Size(200, 20)
            };

            // The OK result closes the form after Click unless BtnOK_Click resets it to None.
            btnOK = new Button
            {
                Text = GetText("btn_ok", "OK"),
                Location = new Point(140, 70),
                Size = new Size(90, 35),
                DialogResult = DialogResult.OK
            };
            btnOK.Click += BtnOK_Click;

            btnCancel = new Button
            {
                Text = GetText("btn_cancel", "Anuluj"),
                Location = new Point(250, 70),
                Size = new Size(90, 35),
                DialogResult = DialogResult.Cancel
            };

            this.Controls.AddRange(new Control[] { lblPrompt, txtName, btnOK, btnCancel });
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// Runs on a mouse click and on Enter through AcceptButton. Blank or whitespace-only names
        /// are rejected, and "  Walls  " is stored as "Walls".
        /// </summary>
        private void BtnOK_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                MessageBox.Show(GetText("add_labelset_msg_enter_name", "Wprowadź nazwę zestawu etykiet."), GetText("msg_error", "Błąd"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // WinForms gives the form the button's OK result before raising Click, so
                // overwriting it with None here is what keeps the dialog open.
                this.DialogResult = DialogResult.None;
                return;
            }

            LabelSetName = txtName.Text.Trim();
        }
    }

    /// <summary>
    /// Dialog for editing an assignment rule
    /// </summary>
    public class EditRuleDialog : Form
    {
        private LabelITPluginMain plugin;

        private IContainer components;
        private DataGridView gridConditions;
        private Button btnAddCondition;
        private Button btnEditCondition;
        private Button btnRemoveCondition;
        private Label lblElementCount;
        private ComboBox cmbLabel;
        private Button btnOK;
        private Button btnCancel;
        private Label lblConditions;
        private Label lblTarget;

        /// <summary>
        /// The one rule instance that all the handlers edit. It starts empty, and after OK it has
        /// at least one condition and a TargetLabel.
        /// </summary>
        public AssignmentRule Rule { get; private set; }

        /// <summary>
        /// Order matters: InitializeComponent creates the controls that ApplyTranslations relabels
        /// and measures, and LoadLabelsComboBox then adds items, grid columns and the demo notice
        /// to them.
        /// </summary>
        public EditRuleDialog(LabelITPluginMain plugin)
        {
            this.plugin = plugin;
            this.Rule = new AssignmentRule();
            InitializeComponent();
            ApplyTranslations();
            LoadLabelsComboBox();
        }

        private string GetText(string key, string defaultValue = "")
        {
            return plugin.GetText(key, defaultValue);
        }

        /// <summary>
        /// Replaces the designer's Polish captions with looked-up text. The count label shows 0
        /// until the first condition change refreshes it.
        /// </summary>
        private void ApplyTranslations()
        {
            this.Text = GetText("edit_rule_title", "Edytuj Regułę");
            btnAddCondition.Text = GetText("edit_rule_btn_add_condition", "Dodaj Warunek");
            btnEditCondition.Text = GetText("edit_rule_btn_edit_condition", "Edytuj Warunek");
            btnRemoveCondition.Text = GetText("edit_rule_btn_remove_condition", "Usuń Warunek");
            lblConditions.Text = GetText("edit_rule_label_conditions", "Warunki (element musi spełniać wszystkie):");
            lblTarget.Text = GetText("edit_rule_label_target", "Etykieta docelowa:");
            btnOK.Text = GetText("btn_ok", "OK");
            btnCancel.Text = GetText("btn_cancel", "Anuluj");
            lblElementCount.Text = string.Format(GetText("edit_rule_element_count", "Liczba elementów spełniających warunki: {0}"), 0);

            // Fix layout to prevent overlapping
            lblElementCount.Font = new Font(lblElementCount.Font.FontFamily, lblElementCount.Font.Size, FontStyle.Regular); // Make it regular weight to save space

            // Dynamically adjust cmbLabel position based on text length
            AdjustLabelComboBoxLayout();
        }

        /// <summary>
        /// Puts the target-label combo box just right of its caption, whose width depends on the
        /// translated text. The Graphics object from CreateGraphics is disposed by the using block.
        /// </summary>
        private void AdjustLabelComboBoxLayout()
        {
            // Get the width of the label text
            using (Graphics g = lblTarget.CreateGraphics())
            {
                SizeF textSize = g.MeasureString(lblTarget.Text, lblTarget.Font);
                int labelWidth = (int)Math.Ceiling(textSize.Width);

                // Position the combobox after the label with some padding
                int newLeft = lblTarget.Left + labelWidth + 10;

                // Ensure minimum left position
                if (newLeft < 150) newLeft = 150;

                cmbLabel.Left = newLeft;

                // Adjust width based on available space
                int availableWidth = this.ClientSize.Width - 30 - newLeft;
                // With a client width of 951 and newLeft 173, availableWidth is 951 - 30 - 173 =
                // 748. At 100 or less the width is fixed at 100.
                if (availableWidth > 100)
                {
                    cmbLabel.Width = availableWidth;
                }
                else
                {
                    cmbLabel.Width = 100;
                }
            }
        }

        /// <summary>
        /// Fills the target-label choices from the plugin's current label set and creates the three
        /// grid columns that RefreshConditionsGrid fills by position.
        /// </summary>
        private void LoadLabelsComboBox()
        {
            var labelSet = plugin.GetCurrentLabelSet();
            var labelsToShow = labelSet.Labels.Keys.ToList();

            // DEMO mode: ogranicz do 2 etykiet
            if (!plugin.IsRegistered && labelsToShow.Count > 2)
            {
                // Unregistered copies keep the first two keys in the dictionary's enumeration
                // order. With five labels, the box lists two and the notice is formatted with 2
                // and 5.
                labelsToShow = labelsToShow.Take(2).ToList();

                // Dodaj informację o ograniczeniu
                Label lblDemoInfo = new Label
                {
                    Text = string.Format(plugin.GetText("demo_info_limited_labels", "⚠ Wersja demonstracyjna: dostępne {0} z {1} etykiet"), 2, labelSet.Labels.Count),
                    Location = new Point(20, this.ClientSize.Height - 70),
                    Size = new Size(this.ClientSize.Width - 40, 20),
                    ForeColor = Color.Red,
                    Font = new Font(this.Font.FontFamily, this.Font.Size, FontStyle.Bold)
                };
                // The notice sits 70 pixels above the bottom of the client area.
                this.Controls.Add(lblDemoInfo);
            }

            // Because the box is a DropDownList, TargetLabel can only be one of the labels added
            // here.
            foreach (var labelKey in labelsToShow)
            {
                cmbLabel.Items.Add(labelKey);
            }

            // Setup grid columns
            gridConditions.Columns.Clear();
            // Column order must match the cell indexes 0 to 2 written in RefreshConditionsGrid.
            gridConditions.Columns.Add("colParameter", GetText("edit_rule_col_parameter", "Parametr"));
            gridConditions.Columns.Add("colOperator", GetText("edit_rule_col_operator", "Operator"));
            gridConditions.Columns.Add("colValue", GetText("edit_rule_col_value", "Wartość"));
        }

        /// <summary>
        /// A condition is appended only when the sub-dialog returns OK. The grid and the match
        /// count are then rebuilt.
        /// </summary>
        private void BtnAddCondition_Click(object sender, EventArgs e)
        {
            using (var dialog = new AddConditionDialog(plugin))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Rule.Conditions.Add(dialog.Condition);
                    RefreshConditionsGrid();
                }
            }
        }

        private void BtnEditCondition_Click(object sender, EventArgs e)
        {
            if (gridConditions.SelectedRows.Count == 0)
            {
                MessageBox.Show(GetText("edit_rule_msg_select_condition", "Zaznacz warunek do edycji."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Rows are rebuilt from Rule.Conditions in list order, and users cannot add rows, so a
            // row index is also the condition's list index.
            int index = gridConditions.SelectedRows[0].Index;
            RuleCondition condition = Rule.Conditions[index];

            // The selected condition is passed in for editing. On OK, the dialog's Condition
            // replaces the list entry at the same index.
            using (var dialog = new AddConditionDialog(plugin, condition))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Rule.Conditions[index] = dialog.Condition;
                    RefreshConditionsGrid();
                }
            }
        }

        private void BtnRemoveCondition_Click(object sender, EventArgs e)
        {
            // With no row selected, nothing happens, and unlike Edit no message is shown.
            if (gridConditions.SelectedRows.Count > 0)
            {
                int index = gridConditions.SelectedRows[0].Index;
                Rule.Conditions.RemoveAt(index);
                RefreshConditionsGrid();
            }
        }

        /// <summary>
        /// Rebuilds every row from scratch after each add, edit or remove, which keeps row indexes
        /// aligned with the list, then refreshes the match count.
        /// </summary>
        private void RefreshConditionsGrid()
        {
            gridConditions.Rows.Clear();
            foreach (var condition in Rule.Conditions)
            {
                DataGridViewRow row = new DataGridViewRow();
                row.CreateCells(gridConditions);
                row.Cells[0].Value = condition.ParameterName;
                row.Cells[1].Value = GetOperatorText(condition.Operator);
                row.Cells[2].Value = condition.Value;
                gridConditions.Rows.Add(row);
            }

            UpdateElementCount();
        }

        private void UpdateElementCount()
        {
            // The plugin counts against the rule as it stands now. The label turns red at 0 and
            // green otherwise, so a rule that matches nothing is flagged before saving.
            int count = plugin.CountRuleMatches(Rule);
            lblElementCount.Text = string.Format(GetText("edit_rule_element_count", "Liczba elementów spełniających warunki: {0}"), count);

            if (count == 0)
                lblElementCount.ForeColor = Color.Red;
            else
                lblElementCount.ForeColor = Color.Green;
        }

        /// <summary>
        /// Uses the same mapping as AssignmentRule.GetOperatorText, with word operators in fixed
        /// Polish instead of going through GetText. Unlisted values show as "=". AddConditionDialog
        /// lists its operators with the same texts.
        /// </summary>
        internal static string GetOperatorText(RuleOperator op)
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

        /// <summary>
        /// The checks run in order, so a rule with no conditions reports that first even when no
        /// label is chosen. TargetLabel is set only after both checks pass.
        /// </summary>
        private void BtnOK_Click(object sender, EventArgs e)
        {
            if (Rule.Conditions.Count == 0)
            {
                MessageBox.Show(GetText("edit_rule_msg_add_condition", "Dodaj co najmniej jeden warunek."), GetText("msg_error", "Błąd"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.DialogResult = DialogResult.None;
                return;
            }

            if (cmbLabel.SelectedItem == null)
            {
                MessageBox.Show(GetText("edit_rule_msg_select_label", "Wybierz etykietę docelową."), GetText("msg_error", "Błąd"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.DialogResult = DialogResult.None;
                return;
            }

            Rule.TargetLabel = cmbLabel.SelectedItem.ToString();
        }

        /// <summary>
        /// Disposes the designer container when present, then lets the base form dispose itself and
        /// its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls with anchors, so the grid grows with the window and the buttons
        /// stay on the bottom edges. Captions set here are later replaced by ApplyTranslations, and
        /// this is where the condition and OK buttons get their Click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EditRuleDialog));
            this.gridConditions = new DataGridView();
            this.btnAddCondition = new Button();
            this.btnEditCondition = new Button();
            this.btnRemoveCondition = new Button();
            this.lblElementCount = new Label();
            this.cmbLabel = new ComboBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.lblConditions = new Label();
            this.lblTarget = new Label();
            ((ISupportInitialize)(this.gridConditions)).BeginInit();
            this.SuspendLayout();
            // 
            // gridConditions
            // 
            this.gridConditions.AllowUserToAddRows = false;
            this.gridConditions.AllowUserToDeleteRows = false;
            this.gridConditions.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.gridConditions.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.gridConditions.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridConditions.Location = new Point(22, 69);
            this.gridConditions.Margin = new Padding(4, 5, 4, 5);
            this.gridConditions.Name = "gridConditions";
            this.gridConditions.RowHeadersVisible = false;
            this.gridConditions.RowHeadersWidth = 62;
            this.gridConditions.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.gridConditions.Size = new Size(900, 338);
            this.gridConditions.TabIndex = 0;
            // 
            // btnAddCondition
            // 
            this.btnAddCondition.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnAddCondition.Image = (Image)resources.GetObject("btnAddCondition.Image");
            this.btnAddCondition.Location = new Point(22, 425);
            this.btnAddCondition.Margin = new Padding(4, 5, 4, 5);
            this.btnAddCondition.Name = "btnAddCondition";
            this.btnAddCondition.Size = new Size(180, 55);
            this.btnAddCondition.TabIndex = 1;
            this.btnAddCondition.Text = "Dodaj Warunek";
            this.btnAddCondition.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnAddCondition.UseVisualStyleBackColor = true;
            this.btnAddCondition.Click += BtnAddCondition_Click;
            // 
            // btnEditCondition
            // 
            this.btnEditCondition.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnEditCondition.Image = (Image)resources.GetObject("btnEditCondition.Image");
            this.btnEditCondition.Location = new Point(218, 425);
            this.btnEditCondition.Margin = new Padding(4, 5, 4, 5);
            this.btnEditCondition.Name = "btnEditCondition";
            this.btnEditCondition.Size = new Size(180, 55);
            this.btnEditCondition.TabIndex = 2;
            this.btnEditCondition.Text = "Edytuj Warunek";
            this.btnEditCondition.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnEditCondition.UseVisualStyleBackColor = true;
            this.btnEditCondition.Click += BtnEditCondition_Click;
            // 
            // btnRemoveCondition
            // 
            this.btnRemoveCondition.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnRemoveCondition.Image = (Image)resources.GetObject("btnRemoveCondition.Image");
            this.btnRemoveCondition.Location = new Point(412, 425);
            this.btnRemoveCondition.Margin = new Padding(4, 5, 4, 5);
            this.btnRemoveCondition.Name = "btnRemoveCondition";
            this.btnRemoveCondition.Size = new Size(180, 55);
            this.btnRemoveCondition.TabIndex = 3;
            this.btnRemoveCondition.Text = "Usuń Warunek";
            this.btnRemoveCondition.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnRemoveCondition.UseVisualStyleBackColor = true;
            this.btnRemoveCondition.Click += BtnRemoveCondition_Click;
            // 
            // lblElementCount
            // 
            this.lblElementCount.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lblElementCount.AutoSize = true;
            this.lblElementCount.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.lblElementCount.Location = new Point(22, 492);
            this.lblElementCount.Margin = new Padding(4, 0, 4, 0);
            this.lblElementCount.Name = "lblElementCount";
            this.lblElementCount.Size = new Size(393, 22);
            this.lblElementCount.TabIndex = 4;
            this.lblElementCount.Text = "Liczba elementów spełniających warunki: 0";
            // 
            // cmbLabel
            // 
            this.cmbLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.cmbLabel.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbLabel.FormattingEnabled = true;
            this.cmbLabel.Location = new Point(171, 534);
            this.cmbLabel.Margin = new Padding(4, 5, 4, 5);
            this.cmbLabel.Name = "cmbLabel";
            this.cmbLabel.Size = new Size(359, 28);
            this.cmbLabel.TabIndex = 5;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(622, 600);
            this.btnOK.Margin = new Padding(4, 5, 4, 5);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(135, 54);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += BtnOK_Click;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(788, 600);
            this.btnCancel.Margin = new Padding(4, 5, 4, 5);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(135, 54);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Anuluj";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // lblConditions
            // 
            this.lblConditions.AutoSize = true;
            this.lblConditions.Location = new Point(22, 23);
            this.lblConditions.Margin = new Padding(4, 0, 4, 0);
            this.lblConditions.Name = "lblConditions";
            this.lblConditions.Size = new Size(313, 20);
            this.lblConditions.TabIndex = 8;
            this.lblConditions.Text = "Warunki (element musi spełniać wszystkie):";
            // 
            // lblTarget
            // 
            this.lblTarget.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lblTarget.AutoSize = true;
            this.lblTarget.Location = new Point(22, 538);
            this.lblTarget.Margin = new Padding(4, 0, 4, 0);
            this.lblTarget.Name = "lblTarget";
            this.lblTarget.Size = new Size(141, 20);
            this.lblTarget.TabIndex = 9;
            this.lblTarget.Text = "Etykieta docelowa:";
            // 
            // EditRuleDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(9F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(951, 678);
            this.Controls.Add(this.lblTarget);
            this.Controls.Add(this.lblConditions);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.cmbLabel);
            this.Controls.Add(this.lblElementCount);
            this.Controls.Add(this.btnRemoveCondition);
            this.Controls.Add(this.btnEditCondition);
            this.Controls.Add(this.btnAddCondition);
            this.Controls.Add(this.gridConditions);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Margin = new Padding(4, 5, 4, 5);
            this.MinimumSize = new Size(739, 616);
            this.Name = "EditRuleDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Edytuj Regułę";
            ((ISupportInitialize)(this.gridConditions)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Dialog for adding a new label
    /// </summary>
    public class AddLabelDialog : Form
    {
        private TextBox txtName;
        private Panel colorPanel;
        private Button btnSelectColor;
        private Button btnOK;
        private Button btnCancel;
        private LabelITPluginMain plugin;

        /// <summary>
        /// Trimmed name, set only when OK passes validation.
        /// </summary>
        public string LabelName { get; private set; }
        /// <summary>
        /// Starts as Blue and keeps the last colour picked, even if the dialog is then cancelled.
        /// </summary>
        public Color LabelColor { get; private set; }

        public AddLabelDialog(LabelITPluginMain plugin)
        {
            this.plugin = plugin;
            // Must be set before InitializeComponents, which copies it into the preview panel's
            // BackColor.
            LabelColor = Color.Blue;
            InitializeComponents();
        }

        private string GetText(string key, string defaultValue = "")
        {
            return plugin.GetText(key, defaultValue);
        }

        private void InitializeComponents()
        {
            this.Text = GetText("add_label_title", "Dodaj Nową Etykietę");
            this.Size = new Size(380, 200);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            Label lblPrompt = new Label
            {
                Text = GetText("add_label_prompt_name", "Nazwa etykiety:"),
                Location = new Point(20, 25),
                Size = new Size(110, 20)
            };

            txtName = new TextBox
            {
                Location = new Point(140, 22),
                Size = new Size(200, 20)
            };

            Label lblColor = new Label
            {
                Text = GetText("add_label_prompt_color", "Kolor:"),
                Location = new Point(20, 65),
                Size = new Size(110, 20)
            };

            colorPanel = new Panel
            {
                Location = new Point(140, 60),
                Size = new Size(100, 30),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = LabelColor
            };

            btnSelectColor = new Button
            {
                Text = GetText("add_label_btn_select_color", "Wybierz"),
                Location = new Point(250, 60),
                Size = new Size(90, 30)
            };
            btnSelectColor.Click += BtnSelectColor_Click;

            btnOK = new Button
            {
                Text = GetText("btn_ok", "OK"),
                Location = new Point(140, 120),
                Size = new Size(90, 35),
                DialogResult = DialogResult.OK
            };
            btnOK.Click += BtnOK_Click;

            btnCancel = new Button
            {
                Text = GetText("btn_cancel", "Anuluj"),
                Location = new Point(250, 120),
                Size = new Size(90, 35),
                DialogResult = DialogResult.Cancel
            };

            this.Controls.AddRange(new Control[] { lblPrompt, txtName, lblColor, colorPanel, btnSelectColor, btnOK, btnCancel });
            this.AcceptButton = btnOK;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// The picker opens on the current colour. Cancelling the picker leaves both the property
        /// and the preview unchanged.
        /// </summary>
        private void BtnSelectColor_Click(object sender, EventArgs e)
        {
            using (ColorDialog colorDialog = new ColorDialog())
            {
                colorDialog.Color = LabelColor;
                if (colorDialog.ShowDialog() == DialogResult.OK)
                {
                    LabelColor = colorDialog.Color;
                    colorPanel.BackColor = LabelColor;
                }
            }
        }

        /// <summary>
        /// Blank or whitespace-only names keep the dialog open, and other names are stored trimmed.
        /// The colour needs no check because it always holds a value.
        /// </summary>
        private void BtnOK_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                MessageBox.Show(GetText("add_label_msg_enter_name", "Wprowadź nazwę etykiety."), GetText("msg_error", "Błąd"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.DialogResult = DialogResult.None;
                return;
            }

            LabelName = txtName.Text.Trim();
        }
    }

    /// <summary>
    /// Dialog for adding a new column (parameter) to the grid
    /// </summary>
    public class AddColumnDialog : Form
    {
        private ComboBox cmbParameter;
        private Button btnOK;
        private Button btnCancel;
        private LabelITPluginMain plugin;

        /// <summary>
        /// Set only by a successful OK; otherwise null.
        /// </summary>
        public string SelectedParameter { get; private set; }

        public AddColumnDialog(LabelITPluginMain plugin)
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
            this.Text = GetText("add_column_title", "Dodaj Kolumnę Parametru");
            this.Size = new Size(420, 180);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            Label lblPrompt = new Label
            {
                Text = GetText("add_column_prompt", "Wybierz parametr liczbowy:"),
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

            // Get numeric parameters
            List<string> numericParams = plugin.GetAvailableNumericParameters();
            // Parameters are shown in the order the plugin returns them. The first one is
            // preselected so OK works without touching the box, and with an empty list nothing is
            // selected.
            foreach (string param in numericParams)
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
        /// SelectedItem is null only when the list is empty, because DropDownList blocks typed
        /// values and the first item is preselected. In that case a warning shows and None keeps
        /// the dialog open.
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
