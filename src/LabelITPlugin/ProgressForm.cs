/*
 * Runs the plugin's main window: a grid of the active label set's labels, with element counts,
 * optional per-parameter sums, a visibility checkbox and a colour swatch, plus buttons for sets,
 * labels, assignments, visibility, sum columns and CSV import and export. The constructor builds
 * and styles the controls, caches button images, fills the set combo box and then the grid. Most
 * actions follow one path: refuse if the current set is read-only, call the plugin object that
 * owns all label data and model operations, then call LoadLabels to rebuild the grid from that
 * data. Each grid row carries its LabelData in Tag, while the placeholder row and the unlabeled
 * row carry null, and handlers use that null to refuse per-label actions. Demo limits of two sets,
 * five labels per set and a reduced table export are checked here whenever the plugin reports it
 * is not registered.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BIMVision;
using System.Linq;
using System.Text;
using System.IO;

namespace LabelITPlugin
{
    /// <summary>
    /// Holds no label data of its own and only mirrors what the plugin reports. Every change goes
    /// through the plugin and is then redrawn with LoadLabels.
    /// </summary>
    public class ProgressForm : Form
    {
        /// <summary>
        /// Each caller passes its own default text with the key, and the plugin's lookup receives
        /// it as the second argument.
        /// </summary>
        private string GetText(string key, string defaultValue = "") => plugin.GetText(key, defaultValue);

        /// <summary>
        /// Writes every static caption from a translation key. It has to run after
        /// InitializeComponent, because it writes to controls created there. The window title is
        /// the one caption that is fixed rather than translated.
        /// </summary>
        private void ApplyTranslations()
        {
            // Tytuł okna
            this.Text = "SmartLabel";
            
            // Panel zestawu etykiet
            lblLabelSet.Text = GetText("main_label_set", "ZESTAW ETYKIET:");
            btnAddLabelSet.Text = GetText("main_btn_new_set", "Nowy Zestaw");
            btnDeleteLabelSet.Text = GetText("main_btn_delete_set", "Usuń Zestaw");
            btnImport.Text = GetText("main_btn_import_csv", "Importuj CSV");
            btnExport.Text = GetText("main_btn_export_csv", "Eksportuj CSV");
            // The combo box and the set buttons are placed from the measured width of this
            // caption, so the layout has to be redone after the caption text changes. A longer
            // translation pushes them further right.
            AdjustLabelSetLayout();
            
            // Panel etykiet
            lblLabels.Text = GetText("main_section_labels", "ETYKIETY");
            btnAdd.Text = GetText("main_btn_add", "Dodaj");
            btnRemove.Text = GetText("main_btn_remove", "Usuń");
            importData.Text = GetText("main_btn_import", "Importuj");
            
            // Panel przypisywania
            lblAssign.Text = GetText("main_section_assign", "PRZYPISZ ETYKIETĘ");
            btnAssign.Text = GetText("main_btn_assign", "Przypisz");
            btnRemoveLabel.Text = GetText("main_btn_detach", "Odłącz");
            btnAutoAssign.Text = GetText("main_btn_auto_assign", "Auto-przypisanie");

            // Panel edycji tabeli
            lblEditTable.Text = GetText("main_section_edit_table", "EDYCJA TABELI");
            btnAddColumn.Text = GetText("main_btn_add_column", "Dodaj Kolumnę");
            btnRemoveColumn.Text = GetText("main_btn_remove_column", "Usuń Kolumnę");
            
            // Panel widoczności
            lblVisibility.Text = GetText("main_section_visibility", "WIDOCZNOŚĆ");
            btnSelectInModel.Text = GetText("main_btn_select_in_model", "Zaznacz w Modelu");
            btnShowAll.Text = GetText("main_btn_show_all", "Pokaż wszystkie");
            btnHideAll.Text = GetText("main_btn_hide_all", "Ukryj wszystkie");
            
            // Panel wyszukiwania
            lblSearch.Text = GetText("main_label_search", "Wyszukaj:");
            btnExportTable.Text = GetText("main_btn_export_table", "Eksportuj Tabelę");
            
            // Tooltips będą zastosowane w InitializeTooltips()
        }

        /// <summary>
        /// Moves the set combo box and the new and delete set buttons to sit 8px right of the
        /// measured caption, and sizes the combo box to stop 15px short of the import button.
        /// Example: a caption at Left 20 measuring 207.3px is rounded up to 208, so comboLeft is
        /// 236. With btnImport.Left at 977 the combo box becomes 977 - 236 - 15 = 726px wide. When
        /// 150px or less remains, the width is set to exactly 150.
        /// </summary>
        private void AdjustLabelSetLayout()
        {
            // Oblicz szerokość etykiety
            using (var g = lblLabelSet.CreateGraphics())
            {
                SizeF textSize = g.MeasureString(lblLabelSet.Text, lblLabelSet.Font);
                // Rounding up means a fractional text width never shrinks the 8px gap.
                int labelWidth = (int)Math.Ceiling(textSize.Width);
                
                // Ustaw pozycję comboboxa i przycisków tuż za etykietą
                int comboLeft = lblLabelSet.Left + labelWidth + 8; // 8px odstępu
                
                // Przesuń combobox i przyciski "Nowy Zestaw" oraz "Usuń Zestaw", ale przyciski importu niech zostaną
                cmbLabelSet.Left = comboLeft;
                // The add button shares the combo box's left edge, which puts it on the row below.
                // The import and export buttons are anchored right and keep their place.
                btnAddLabelSet.Left = comboLeft;
                // The delete button is placed from the add button's new Right, so moving the add
                // button also moves the delete button.
                btnDeleteLabelSet.Left = btnAddLabelSet.Right + 8;

                // Dopasuj szerokość comboboxa żeby nie nachodził na przyciski import/export
                int availableWidth = btnImport.Left - comboLeft - 15; // 15px margines
                // The limit is strict: an available width of exactly 150 takes the else branch,
                // which gives the same 150.
                if (availableWidth > 150) // minimum 150px width
                {
                    cmbLabelSet.Width = availableWidth;
                }
                else
                {
                    cmbLabelSet.Width = 150; // minimum jeśli jest mało miejsca
                }
            }
        }

        /// <summary>
        /// Shared generator for the colours given to labels imported from a text list.
        /// </summary>
        private Random random = new Random();
        /// <summary>
        /// Maps each button that had an image when it was styled to that image.
        /// UpdateButtonVisualState makes grey copies from these images and restores them when the
        /// button is enabled again. A button with no entry is enabled and disabled without any
        /// visual change.
        /// </summary>
        private Dictionary<Button, Image> buttonOriginalImages = new Dictionary<Button, Image>();
        /// <summary>
        /// Owns the label sets, the assignments, the counts, the translations and the model
        /// operations. The form only reads from it and calls into it.
        /// </summary>
        private readonly LabelITPluginMain plugin;
        /// <summary>
        /// Viewer API used directly for object lookup, selection, zoom and recolouring.
        /// </summary>
        private readonly BIMVision.ApiWrapper api;
        /// <summary>
        /// Wraps the viewer's window handle, so this form and its dialogs open as children of the
        /// viewer window.
        /// </summary>
        private readonly IWin32Window owner;

        /// <summary>
        /// Order matters here: the controls must exist before translation, styling and caching
        /// their images. Button images must be cached before the first LoadLabels, because
        /// LoadLabels ends in UpdateButtonStates, which greys images only for cached buttons.
        /// </summary>
        public ProgressForm(LabelITPluginMain plugin, BIMVision.ApiWrapper api, IntPtr viewerHwnd)
        {
            this.plugin = plugin;
            this.api = api;
            this.owner = new Win32Window(viewerHwnd);

            // Creates every control that the later steps write to.
            InitializeComponent();
            ApplyTranslations();

            // Set form theme
            this.BackColor = Color.FromArgb(250, 250, 252);
            // The swatch column is painted by this handler and holds no cell value.
            gridLabels.CellPainting += GridLabels_CellPainting;
            InitializeTooltips();
            // Also fills buttonOriginalImages, which the greying in UpdateButtonStates needs.
            StylePanels();
            
            // Initialize label set selection
            RefreshLabelSetComboBox();
            // Selecting the current set in the combo box fires SelectedIndexChanged, but the
            // handler sees the same name and does nothing, so the grid has to be filled explicitly
            // here.
            LoadLabels();
        }

        /// <summary>
        /// Paints the colour preview cell as a solid block of the row label's RGB colour, or white
        /// for rows whose Tag is null. FromArgb throws if any channel falls outside 0 to 255.
        /// </summary>
        private void GridLabels_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Header cells have index -1 and are left to default painting.
            if (e.ColumnIndex >= 0 && e.RowIndex >= 0 && gridLabels.Columns[e.ColumnIndex].Name == "colColorPreview")
            {
                var label = gridLabels.Rows[e.RowIndex].Tag as LabelData;
                Color c = Color.White;
                if (label != null)
                {
                    c = Color.FromArgb((int)label.Color.r, (int)label.Color.g, (int)label.Color.b);
                }
                
                using (var brush = new SolidBrush(c))
                {
                    e.Graphics.FillRectangle(brush, e.CellBounds);
                }
                using (var pen = new Pen(gridLabels.GridColor))
                {
                    // Width and height are reduced by 1 because DrawRectangle covers one pixel
                    // beyond the given size. This keeps the border inside the cell.
                    e.Graphics.DrawRectangle(pen, e.CellBounds.Left, e.CellBounds.Top, e.CellBounds.Width - 1, e.CellBounds.Height - 1);
                }
                
                // Marking the event handled stops the grid from also drawing its own background
                // and text over the swatch.
                e.Handled = true;
            }
        }

        /// <summary>
        /// This method hides Form.Show instead of overriding it. A call made through a ProgressForm
        /// reference gets the owner parenting, while a call through a plain Form reference reaches
        /// the base method.
        /// </summary>
        public void Show()
        {
            if (owner != null)
            {
                // If showing with the viewer as owner throws, the form is shown without an owner
                // instead.
                try { base.Show(owner); } catch { base.Show(); }
            }
            else
            {
                base.Show();
            }
        }
        
        /// <summary>
        /// Sets which buttons are enabled from two inputs: whether the current set is read-only,
        /// and whether any grid row is selected. Only Assign and Select in Model also need a
        /// selection. The set-level buttons (new set, delete set, CSV import and export, table
        /// export) are not changed here.
        /// </summary>
        public void UpdateButtonStates()
        {
            LabelSet currentSet = plugin.GetCurrentLabelSet();
            // The plugin is expected to always return a set here, because IsReadOnly is read
            // without a null check.
            bool isReadOnly = currentSet.IsReadOnly;

            btnAdd.Enabled = !isReadOnly;
            btnRemove.Enabled = !isReadOnly;
            importData.Enabled = !isReadOnly;

            // Selected rows with a null Tag also count. This means selecting the unlabeled row
            // still enables Assign, and the click handler then rejects that row.
            bool hasSelection = gridLabels.SelectedRows.Count > 0;
            
            btnAssign.Enabled = hasSelection && !isReadOnly;
            btnRemoveLabel.Enabled = !isReadOnly;

            btnSelectInModel.Enabled = hasSelection && !isReadOnly;
            btnAutoAssign.Enabled = !isReadOnly;
            btnShowAll.Enabled = !isReadOnly;
            btnHideAll.Enabled = !isReadOnly;
            btnAddColumn.Enabled = !isReadOnly;
            btnRemoveColumn.Enabled = !isReadOnly;
            
            // Update visuals for all relevant buttons
            UpdateButtonVisualState(btnAdd);
            UpdateButtonVisualState(btnRemove);
            UpdateButtonVisualState(importData);
            UpdateButtonVisualState(btnAssign);
            UpdateButtonVisualState(btnRemoveLabel);
            UpdateButtonVisualState(btnSelectInModel);
            UpdateButtonVisualState(btnAutoAssign);
            UpdateButtonVisualState(btnShowAll);
            UpdateButtonVisualState(btnHideAll);
            UpdateButtonVisualState(btnAddColumn);
            UpdateButtonVisualState(btnRemoveColumn);
        }

        /// <summary>
        /// Gives disabled buttons a grey copy of their cached image, grey text and a plain white
        /// background, and gives enabled buttons their original look back. Buttons with no cached
        /// image are skipped entirely.
        /// </summary>
        private void UpdateButtonVisualState(Button btn)
        {
            if (!buttonOriginalImages.ContainsKey(btn)) return;

            // Dispose previous disabled image if it exists and is different from original; both
            // branches below replace it.
            if (btn.Image != null && btn.Image != buttonOriginalImages[btn])
            {
                btn.Image.Dispose();
            }

            if (!btn.Enabled)
            {
                // Disable: create gray version
                Image original = buttonOriginalImages[btn];
                if (original != null)
                {
                    Bitmap bmp = new Bitmap(original.Width, original.Height);
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        // ControlPaint draws the standard disabled rendering of the original into
                        // the new bitmap, which has the same size as the original.
                        ControlPaint.DrawImageDisabled(g, original, 0, 0, Color.Transparent);
                    }
                    btn.Image = bmp;
                }
                btn.ForeColor = Color.Gray;
                // Zmiana stylu tła: użycie FlatAppearance lub UseVisualStyleBackColor=false + BackColor=White
                // aby uniknąć szarego "Default/Unsupported"
                btn.UseVisualStyleBackColor = false;
                btn.BackColor = Color.White;
            }
            else
            {
                // Enable: restore original
                btn.Image = buttonOriginalImages[btn];
                btn.ForeColor = Color.Black;
                // Turning visual styles back on lets the themed background replace the white one
                // set while the button was disabled.
                btn.UseVisualStyleBackColor = true;
            }
        }
        
        /// <summary>
        /// Fires on every change of row selection, including the one made programmatically inside
        /// LoadLabels.
        /// </summary>
        private void GridLabels_SelectionChanged(object sender, EventArgs e)
        {
            UpdateButtonStates();
        }

        /// <summary>
        /// Double-clicking a label row asks the plugin to select that label's elements. The
        /// placeholder row and the unlabeled row only show a message, and a double-click on a
        /// header (row -1) is ignored.
        /// </summary>
        private void GridLabels_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                var label = gridLabels.Rows[e.RowIndex].Tag as LabelData;
                if (label == null)
                {
                    MessageBox.Show(GetText("msg_cannot_select_none", "Nie można zaznaczyć elementów dla opcji <brak>."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                plugin.SelectElementsWithLabel(label.Name);
            }
        }

        /// <summary>
        /// Selects and zooms to the elements tagged with any of the selected labels. Assignments
        /// are kept as a map from element global id to label name, and the viewer works with object
        /// ids. So each global id is resolved by walking all model objects and reading
        /// GetObjectInfo2 for each until global_id matches. The work grows with tagged elements
        /// times model objects. Rows whose Tag is null are skipped.
        /// </summary>
        private void BtnSelectInModel_Click(object sender, EventArgs args)
        {
            if (gridLabels.SelectedRows.Count == 0)
            {
                MessageBox.Show(GetText("msg_select_label", "Zaznacz co najmniej jedną etykietę."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            try
            {
                var currentSet = plugin.GetCurrentLabelSet();
                List<OBJECT_ID> selectedObjects = new List<OBJECT_ID>();
                foreach (DataGridViewRow row in gridLabels.SelectedRows)
                {
                    string labelName;
                    var label = row.Tag as LabelData;
                    if (label != null)
                    {
                        labelName = label.Name;
                        // Keys of ElementLabels are global ids and values are label names. Every
                        // key whose value equals this label's name is collected.
                        var elementIds = currentSet.ElementLabels
                            .Where(e => e.Value == labelName)
                            .Select(e => e.Key)
                            .ToList();
                        // The object list is fetched again for each selected label.
                        var allObjects = api.GetAllObjects();
                        if (allObjects != null)
                        {
                            foreach (var elementId in elementIds)
                            {
                                foreach (var objId in allObjects)
                                {
                                    // A failure on one object is ignored, so the scan goes on with
                                    // the next object.
                                    try
                                    {
                                        var info = api.GetObjectInfo2(new[] { objId });
                                        if (info != null && info.Length > 0 && info[0].global_id == elementId)
                                        {
                                            selectedObjects.Add(objId);
                                            // The matched object is set back to its default colour
                                            // before selection.
                                            api.SetDefaultColor(objId);
                                            // Only the first object with a matching global id is
                                            // taken.
                                            break;
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                    }
                }
                // When nothing matched, the viewer's selection and view are left as they were.
                if (selectedObjects.Count > 0)
                {
                    api.UseSelectionColor(true);
                    api.SelectMany(selectedObjects.ToArray(), SelectType.select_without_openings);
                    // The zoom takes the same array and its length as a count.
                    api.ZoomToObjects(selectedObjects.ToArray(), (uint)selectedObjects.Count);
                    // The plugin's colour restore runs last, after the objects were reset to their
                    // default colour and selected.
                    plugin.RestoreColorsAfterSelection();
                }
            }
            catch (Exception ex)
            {
                // Any other failure while gathering or selecting is shown to the user rather than
                // thrown.
                MessageBox.Show(GetText("msg_error", "Błąd") + ": " + ex.Message, GetText("msg_error", "Błąd"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Switches the plugin to the chosen set and rebuilds the grid. The name check stops a
        /// reselect of the current set, such as the one made in RefreshLabelSetComboBox, from
        /// switching and reloading again.
        /// </summary>
        private void CmbLabelSet_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbLabelSet.SelectedItem != null)
            {
                string selectedSetName = cmbLabelSet.SelectedItem.ToString();
                if (selectedSetName != plugin.GetCurrentLabelSetName())
                {
                    plugin.SwitchLabelSet(selectedSetName);
                    LoadLabels();
                }
            }
        }

        /// <summary>
        /// Creates a set through a name dialog. Before that, an unregistered copy counts the
        /// existing sets while leaving out the placeholder set. Example: the names {placeholder, A,
        /// B} give a count of 2, which blocks the new set, while {placeholder, A} lets one more set
        /// be made.
        /// </summary>
        private void BtnAddLabelSet_Click(object sender, EventArgs e)
        {
            // Wersja demonstracyjna - sprawdź limit zestawów (max 2)
            if (!plugin.IsRegistered)
            {
                string defaultSetName = GetText("labelset_none", "<none>");
                // The placeholder is matched by its translated name, so this count depends on the
                // same text key that the plugin uses for that set.
                int currentSetCount = plugin.GetLabelSetNames().Count(name => name != defaultSetName);
                if (currentSetCount >= 2)
                {
                    MessageBox.Show(
                        string.Format(GetText("demo_msg_max_labelsets", "Wersja demonstracyjna ogranicza liczbę zestawów do {0}.\n\nAby tworzyć więcej zestawów, zakup pełną wersję wtyczki SmartLabel."), 2),
                        GetText("demo_msg_title", "Wersja demonstracyjna"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }
            }
            
            using (var addLabelSetDialog = new AddLabelSetDialog(plugin))
            {
                if (owner != null) addLabelSetDialog.ShowDialog(owner);
                else addLabelSetDialog.ShowDialog();

                // ShowDialog's return value is not used, and the result is read from the dialog's
                // DialogResult property instead.
                if (addLabelSetDialog.DialogResult == DialogResult.OK)
                {
                    // When CreateLabelSet returns false, nothing changes and the user is told the
                    // set could not be made, with a duplicate name given as the likely cause.
                    if (plugin.CreateLabelSet(addLabelSetDialog.LabelSetName))
                    {
                        RefreshLabelSetComboBox();
                        // Selecting the new name fires SelectedIndexChanged. Its handler switches
                        // to the set and reloads the grid only if the plugin is not already on it.
                        cmbLabelSet.SelectedItem = addLabelSetDialog.LabelSetName;
                    }
                    else
                    {
                        MessageBox.Show(GetText("msg_cannot_create_labelset", "Nie można utworzyć zestawu etykiet. Sprawdź czy nie istnieje już zestaw o tej nazwie."), GetText("msg_error", "Błąd"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the current set after a confirmation. The placeholder set is matched by its
        /// translated name and cannot be deleted. After the delete, the plugin decides which set is
        /// current, and the form then redraws both the combo box and the grid.
        /// </summary>
        private void BtnDeleteLabelSet_Click(object sender, EventArgs e)
        {
            string defaultSetName = GetText("labelset_none", "<none>");
            string currentSetName = plugin.GetCurrentLabelSetName();
            if (currentSetName == defaultSetName)
            {
                MessageBox.Show(GetText("msg_cannot_delete_none_set", "Nie można usunąć zestawu <brak>."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (MessageBox.Show(string.Format(GetText("msg_confirm_delete_labelset", "Czy na pewno usunąć zestaw etykiet '{0}'?\n\nSpowoduje to usunięcie wszystkich etykiet i przypisań w tym zestawie."), currentSetName),
                GetText("msg_confirm", "Potwierdzenie"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                if (plugin.DeleteLabelSet(currentSetName))
                {
                    RefreshLabelSetComboBox();
                    LoadLabels();
                }
            }
        }

        /// <summary>
        /// Rebuilds the combo box from the plugin's set names in their order and reselects the
        /// current set. Clearing the items resets the selection, and setting SelectedItem to a name
        /// not in the list leaves nothing selected.
        /// </summary>
        private void RefreshLabelSetComboBox()
        {
            cmbLabelSet.Items.Clear();
            foreach (string setName in plugin.GetLabelSetNames())
            {
                cmbLabelSet.Items.Add(setName);
            }
            cmbLabelSet.SelectedItem = plugin.GetCurrentLabelSetName();
        }

        /// <summary>
        /// Public entry point that refreshes both the set list and the grid from the plugin's
        /// current state.
        /// </summary>
        public void RefreshLabels()
        {
            RefreshLabelSetComboBox();
            LoadLabels();
        }

        /// <summary>
        /// Rebuilds the grid's columns and rows from the current set. The column order is name,
        /// count, one column per SelectedSumParameters entry, then, for editable sets only,
        /// visibility, then swatch, then, for editable sets only, the colour button. Example with
        /// parameters [Area, Volume] on an editable set: 0 name, 1 count, 2 Area, 3 Volume, 4
        /// visibility, 5 swatch, 6 button. The rows are recreated each time, so the selection is
        /// remembered by label name and restored at the end.
        /// </summary>
        private void LoadLabels()
        {
            var previouslySelectedLabels = new List<string>();
            foreach (DataGridViewRow dr in gridLabels.SelectedRows)
            {
                LabelData label = dr.Tag as LabelData;
                if (label != null)
                {
                    previouslySelectedLabels.Add(label.Name);
                }
            }
            // The columns are rebuilt on every call because the list of sum parameters and the
            // set's read-only state can both change between calls.
            gridLabels.Rows.Clear();
            gridLabels.Columns.Clear();
            var currentSet = plugin.GetCurrentLabelSet();
            var colLabel = new DataGridViewTextBoxColumn { Name = "colLabel", HeaderText = GetText("main_col_label", "Etykieta"), ReadOnly = true, FillWeight = 30 };
            gridLabels.Columns.Add(colLabel);
            var colCount = new DataGridViewTextBoxColumn { Name = "colCount", HeaderText = GetText("main_col_count", "Liczba"), ReadOnly = true, FillWeight = 15 };
            gridLabels.Columns.Add(colCount);
            foreach (string param in plugin.SelectedSumParameters)
            {
                var colParam = new DataGridViewTextBoxColumn { Name = "colParam_" + param, HeaderText = param, ReadOnly = true, FillWeight = 20 };
                gridLabels.Columns.Add(colParam);
            }
            // Read-only sets get no visibility or colour-button column, so the per-label handlers
            // for those columns never trigger on them.
            if (!currentSet.IsReadOnly)
            {
                var colVisibility = new DataGridViewCheckBoxColumn { Name = "colVisibility", HeaderText = GetText("main_col_visibility", "Widoczność"), FillWeight = 12, TrueValue = true, FalseValue = false };
                gridLabels.Columns.Add(colVisibility);
            }
            var colColorPreview = new DataGridViewTextBoxColumn { Name = "colColorPreview", HeaderText = GetText("main_col_color", "Kolor"), ReadOnly = true, FillWeight = 15 };
            gridLabels.Columns.Add(colColorPreview);
            if (!currentSet.IsReadOnly)
            {
                var colColor = new DataGridViewButtonColumn { Name = "colColor", HeaderText = "", Text = GetText("main_btn_change", "Zmień"), UseColumnTextForButtonValue = true, FillWeight = 15 };
                gridLabels.Columns.Add(colColor);
            }
            // A read-only set shows one placeholder row: the name, dashes for the count and for
            // each sum, and a null Tag. The count refresh and the selection restore are skipped.
            if (currentSet.IsReadOnly)
            {
                DataGridViewRow noneRow = new DataGridViewRow();
                noneRow.CreateCells(gridLabels);
                noneRow.Cells[0].Value = GetText("labelset_none", "<brak>");
                noneRow.Cells[1].Value = "-";
                for (int i = 0; i < plugin.SelectedSumParameters.Count; i++)
                {
                    // Sum columns always start at index 2, right after name and count.
                    noneRow.Cells[2 + i].Value = "-";
                }
                noneRow.Tag = null;
                gridLabels.Rows.Add(noneRow);
                UpdateButtonStates();
                return;
            }
            // Counts are refreshed through the plugin before the rows read Count, ParameterSums
            // and UnlabeledCount.
            plugin.UpdateLabelCounts();
            // Rows are sorted by name with the default string comparer, and the same order is used
            // by the table export.
            foreach (var label in currentSet.Labels.Values.OrderBy(l => l.Name))
            {
                DataGridViewRow row = new DataGridViewRow();
                row.CreateCells(gridLabels);
                row.Cells[0].Value = label.Name;
                row.Cells[1].Value = label.Count.ToString();
                int colIndex = 2;
                foreach (string param in plugin.SelectedSumParameters)
                {
                    if (label.ParameterSums.ContainsKey(param))
                    {
                        // The sums are formatted with two decimals in the current culture. A
                        // parameter with no entry on the label shows 0.00.
                        row.Cells[colIndex].Value = label.ParameterSums[param].ToString("F2");
                    }
                    else
                    {
                        row.Cells[colIndex].Value = "0.00";
                    }
                    colIndex++;
                }
                // After the sum columns, colIndex points at the visibility column. That column
                // exists here because read-only sets returned earlier. The swatch cell gets no
                // value because CellPainting draws it.
                row.Cells[colIndex].Value = label.IsVisible;
                colIndex++;
                row.Tag = label;
                gridLabels.Rows.Add(row);
            }
            // The last row stands for elements with no label in this set. Its count and visibility
            // come from the set itself, and its Tag is null.
            DataGridViewRow unlabeledRow = new DataGridViewRow();
            unlabeledRow.CreateCells(gridLabels);
            unlabeledRow.Cells[0].Value = GetText("main_no_label", "<brak etykiety>");
            unlabeledRow.Cells[1].Value = currentSet.UnlabeledCount.ToString();
            int unlabeledColIndex = 2;
            foreach (string param in plugin.SelectedSumParameters)
            {
                unlabeledRow.Cells[unlabeledColIndex].Value = "-";
                unlabeledColIndex++;
            }
            unlabeledRow.Cells[unlabeledColIndex].Value = currentSet.UnlabeledVisible;
            unlabeledColIndex++;
            unlabeledColIndex++;
            // The colour button column is found by name, and in the unlabeled row its button is
            // blanked out. The text is emptied, the style is flat, and the text colour is set to
            // the background colour, so the cell looks empty. Clicks still reach CellClick, which
            // rejects the null Tag.
            int colColorIndex = gridLabels.Columns.IndexOf(gridLabels.Columns["colColor"]);
            if (colColorIndex >= 0 && colColorIndex < unlabeledRow.Cells.Count)
            {
                var cell = unlabeledRow.Cells[colColorIndex] as DataGridViewButtonCell;
                if (cell != null)
                {
                    // The cell shows its own empty value, not the column's text; Mono also reads
                    // the column's text while setting a value on a row not yet in the grid.
                    cell.UseColumnTextForButtonValue = false;
                    cell.Value = "";
                    cell.Style.BackColor = gridLabels.DefaultCellStyle.BackColor;
                    cell.Style.ForeColor = gridLabels.DefaultCellStyle.BackColor;
                    cell.FlatStyle = FlatStyle.Flat;
                    cell.ReadOnly = true;
                }
            }
            unlabeledRow.Tag = null;
            gridLabels.Rows.Add(unlabeledRow);
            // The selection is restored only when rows were selected before. ClearSelection first
            // removes the first-row selection the grid makes on its own. Rows with a null Tag are
            // never reselected.
            if (previouslySelectedLabels.Count > 0)
            {
                gridLabels.ClearSelection();
                foreach (DataGridViewRow row in gridLabels.Rows)
                {
                    var label = row.Tag as LabelData;
                    if (label != null && previouslySelectedLabels.Contains(label.Name))
                    {
                        row.Selected = true;
                    }
                }
            }
            // The button states follow the restored selection.
            UpdateButtonStates();
        }

        /// <summary>
        /// Hides the rows whose name does not contain the search text. The match ignores case
        /// through ToLower in the current culture. Rows with a null Tag are matched on their
        /// displayed text. Example: "wall" keeps "Walls" and "Curtain Wall" visible. Empty or
        /// whitespace-only text shows every row.
        /// </summary>
        private void FilterLabels(string searchText)
        {
            if (string.IsNullOrWhiteSpace(searchText))
            {
                // Pokaż wszystkie wiersze
                foreach (DataGridViewRow row in gridLabels.Rows)
                {
                    row.Visible = true;
                }
                return;
            }

            searchText = searchText.ToLower();
            foreach (DataGridViewRow row in gridLabels.Rows)
            {
                var label = row.Tag as LabelData;
                string labelName = label != null ? label.Name : row.Cells[0].Value?.ToString() ?? "";
                row.Visible = labelName.ToLower().Contains(searchText);
            }
        }

        private void TxtSearch_TextChanged(object sender, EventArgs e)
        {
            // Filtering runs on every keystroke.
            FilterLabels(txtSearch.Text);
        }

        /// <summary>
        /// Lets the user define one rule in a dialog and applies it through the plugin, then
        /// reports how many elements the plugin says it labelled. The grid is reloaded whether or
        /// not the dialog was confirmed.
        /// </summary>
        private void BtnAutoAssign_Click(object sender, EventArgs e)
        {
            if (plugin.GetCurrentLabelSet().IsReadOnly)
            {
                MessageBox.Show(GetText("msg_cannot_apply_rules_none", "Nie można stosować reguł w zestawie <brak>. Utwórz nowy zestaw."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (var ruleDialog = new EditRuleDialog(plugin))
            {
                DialogResult result = owner != null ? ruleDialog.ShowDialog(owner) : ruleDialog.ShowDialog();
                if (result == DialogResult.OK && ruleDialog.Rule != null)
                {
                    // ApplyRules takes a list, and this button always passes a list holding
                    // exactly one rule.
                    List<AssignmentRule> rules = new List<AssignmentRule> { ruleDialog.Rule };
                    int assignedCount = plugin.ApplyRules(rules);
                    MessageBox.Show(string.Format(GetText("auto_assign_msg_success", "Przypisano etykiety do {0} elementów."), assignedCount),
                        GetText("msg_success", "Sukces"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            LoadLabels();
        }

        /// <summary>
        /// Adds a label with the name and colour chosen in a dialog. An unregistered copy blocks
        /// the add once the set already has 5 labels, so the sixth is refused. Handling of
        /// duplicate names is left to plugin.AddLabel.
        /// </summary>
        private void BtnAdd_Click(object sender, EventArgs e)
        {
            var currentSet = plugin.GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
            {
                MessageBox.Show(GetText("msg_cannot_add_label_none", "Nie można dodawać etykiet do zestawu <brak>. Utwórz nowy zestaw."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Wersja demonstracyjna - sprawdź limit etykiet (max 5 w zestawie)
            if (!plugin.IsRegistered && currentSet.Labels.Count >= 5)
            {
                MessageBox.Show(
                    string.Format(GetText("demo_msg_max_labels_per_set", "Wersja demonstracyjna ogranicza liczbę etykiet do {0} w jednym zestawie.\n\nAby dodawać więcej etykiet, zakup pełną wersję wtyczki SmartLabel."), 5),
                    GetText("demo_msg_title", "Wersja demonstracyjna"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            using (var addLabelDialog = new AddLabelDialog(plugin))
            {
                if (owner != null) addLabelDialog.ShowDialog(owner);
                else addLabelDialog.ShowDialog();

                if (addLabelDialog.DialogResult == DialogResult.OK)
                {
                    plugin.AddLabel(addLabelDialog.LabelName, addLabelDialog.LabelColor);
                    LoadLabels();
                }
            }
        }

        /// <summary>
        /// Removes the label in the first selected row after a confirmation, even when several rows
        /// are selected. Rows with a null Tag are refused.
        /// </summary>
        private void BtnRemove_Click(object sender, EventArgs e)
        {
            if (plugin.GetCurrentLabelSet().IsReadOnly)
            {
                MessageBox.Show(GetText("msg_cannot_remove_label_none", "Nie można usuwać etykiet z zestawu <brak>."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (gridLabels.SelectedRows.Count > 0)
            {
                var label = gridLabels.SelectedRows[0].Tag as LabelData;
                if (label == null)
                {
                    MessageBox.Show(GetText("msg_cannot_delete_none_label", "Nie można usunąć opcji <brak>."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                string labelName = label.Name;
                if (MessageBox.Show(string.Format(GetText("msg_confirm_delete_label", "Czy na pewno usunąć etykietę '{0}'?\n\nSpowoduje to usunięcie przypisań z elementów."), labelName), 
                    GetText("msg_confirm", "Potwierdzenie"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    plugin.RemoveLabel(labelName);
                    LoadLabels();
                }
            }
            else
            {
                MessageBox.Show(GetText("msg_select_label_to_delete", "Wybierz etykietę do usunięcia."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Assigns the label of the first selected grid row to the elements currently selected in
        /// the viewer, through the plugin. Rows with a null Tag are refused with the same message
        /// as having no selection.
        /// </summary>
        private void BtnAssign_Click(object sender, EventArgs e)
        {
            if (plugin.GetCurrentLabelSet().IsReadOnly)
            {
                MessageBox.Show(GetText("msg_cannot_assign_none", "Nie można przypisywać etykiet w zestawie <brak>. Utwórz nowy zestaw."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (gridLabels.SelectedRows.Count > 0)
            {
                var label = gridLabels.SelectedRows[0].Tag as LabelData;
                if (label == null)
                {
                    MessageBox.Show(GetText("msg_select_label_to_assign", "Wybierz etykietę do przypisania."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                string labelName = label.Name;
                plugin.AssignLabelToSelection(labelName);
                LoadLabels();
            }
            else
            {
                MessageBox.Show(GetText("msg_select_label_to_assign", "Wybierz etykietę do przypisania."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Detaches labels from the viewer's current selection without looking at the grid
        /// selection, then reloads the grid so counts update.
        /// </summary>
        private void BtnRemoveLabel_Click(object sender, EventArgs e)
        {
            if (plugin.GetCurrentLabelSet().IsReadOnly)
            {
                MessageBox.Show(GetText("msg_cannot_unassign_none", "Nie można usuwać przypisań etykiet w zestawie <brak>."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            plugin.RemoveAnyLabelFromSelection();
            LoadLabels();
        }

        /// <summary>
        /// Handles clicks on the visibility checkboxes. Read-only sets have no such column, so this
        /// returns early for them.
        /// </summary>
        private void GridLabels_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;

            var currentSet = plugin.GetCurrentLabelSet();
            if (currentSet.IsReadOnly) return;

            if (gridLabels.Columns[e.ColumnIndex].Name == "colVisibility")
            {
                var label = gridLabels.Rows[e.RowIndex].Tag as LabelData;
                // CommitEdit writes the checkbox's new state into the cell Value. Without it,
                // Value would still hold the state from before the click.
                gridLabels.CommitEdit(DataGridViewDataErrorContexts.Commit);

                // The unlabeled row (null Tag) toggles the set's UnlabeledVisible flag and the
                // plugin's visibility for unlabeled elements. A label row toggles that label's
                // IsVisible flag and its elements.
                if (label == null)
                {
                    bool isVisible = (bool)gridLabels.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
                    currentSet.UnlabeledVisible = isVisible;
                    plugin.SetUnlabeledVisibility(isVisible);
                }
                else
                {
                    bool isVisible = (bool)gridLabels.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
                    label.IsVisible = isVisible;
                    plugin.SetLabelVisibility(label.Name, isVisible);
                }
            }
        }

        /// <summary>
        /// Handles the colour button column through CellClick. Clicks on the blanked button in the
        /// unlabeled row land here and are refused by the null Tag check.
        /// </summary>
        private void GridLabels_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;

            var currentSet = plugin.GetCurrentLabelSet();
            if (currentSet.IsReadOnly) return;

            if (gridLabels.Columns[e.ColumnIndex].Name == "colColor")
            {
                var label = gridLabels.Rows[e.RowIndex].Tag as LabelData;
                if (label == null)
                {
                    MessageBox.Show(GetText("msg_cannot_change_color_none", "Nie można zmienić koloru dla opcji <brak>."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                 // A ColorDialog opens preset to the label's current colour. Nothing happens
                 // unless the user confirms a different colour.
                 using (var colorDialog = new ColorDialog())
                {
                    colorDialog.Color = label.WinColor;

                    DialogResult result = owner != null ? colorDialog.ShowDialog(owner) : colorDialog.ShowDialog();

                    if (result == DialogResult.OK && colorDialog.Color != label.WinColor)
                    {
                        // Both colour forms on the label are updated: WinColor is what the dialog
                        // compares against, and Color is the RGB form that the swatch painting and
                        // the viewer use.
                        label.WinColor = colorDialog.Color;
                        label.Color = new ColorRGB { r = colorDialog.Color.R, g = colorDialog.Color.G, b = colorDialog.Color.B };
                        var allObjects = api.GetAllObjects();
                        if (allObjects != null)
                        {
                            // The same global-id scan as in BtnSelectInModel_Click finds the
                            // object for each element with this label, and each object is
                            // recoloured with the new colour.
                            var entityIdsForLabel = currentSet.ElementLabels.Where(ent => ent.Value == label.Name).Select(ent => ent.Key);
                            foreach (var entityId in entityIdsForLabel)
                            {
                                foreach (var objId in allObjects)
                                {
                                    try
                                    {
                                        var info = api.GetObjectInfo2(new[] { objId });
                                        if (info != null && info.Length > 0 && info[0].global_id == entityId)
                                        {
                                            api.SetColor(objId, label.Color, false);
                                            break;
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                        // The viewer is asked to redraw once after all the recolouring. LoadLabels
                        // then repaints the swatch.
                        api.Invalidate();
                        LoadLabels();
                    }
                }
            }
        }

        /// <summary>
        /// Exports all sets through the plugin to a CSV file. The suggested file name ends in a
        /// timestamp, so repeated exports do not collide.
        /// </summary>
        private void BtnExport_Click(object sender, EventArgs e)
        {
            using (var saveDialog = new SaveFileDialog())
            {
                saveDialog.Filter = "CSV Files (*.csv)|*.csv";
                saveDialog.DefaultExt = "csv";
                saveDialog.FileName = $"SmartLabel_AllSets_{DateTime.Now:yyyyMMdd_HHmmss}.csv";
                DialogResult result = owner != null ? saveDialog.ShowDialog(owner) : saveDialog.ShowDialog();
                
                if (result == DialogResult.OK)
                {
                    plugin.ExportToCSV(saveDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Imports sets from a CSV file through the plugin. An unregistered copy counts the user
        /// sets (all except the placeholder name). At 2 it stops. At 1 it only warns that one set
        /// with at most 5 labels can be added. At 0 it goes on with no message. This handler passes
        /// only the file name, so what actually gets imported is up to ImportFromCSV.
        /// </summary>
        private void BtnImport_Click(object sender, EventArgs e)
        {
            // Wersja demonstracyjna - sprawdź czy można zaimportować pomimo zewnętrznych zestawów etykiet
            if (!plugin.IsRegistered)
            {
                string defaultSetName = GetText("labelset_none", "<none>");
                int currentSetCount = plugin.GetLabelSetNames().Count(name => name != defaultSetName);
                
                if (currentSetCount >= 2)
                {
                    // Już jest maksymalna liczba zestawów - nie można nic importować
                    MessageBox.Show(
                        string.Format(GetText("demo_msg_import_no_space", 
                            "W wersji demonstracyjnej posiadasz już maksymalną liczbę zestawów ({0}).\n\nAby importować szablon, usuń istniejące zestawy lub zakup pełną wersję wtyczki SmartLabel."), 2),
                        GetText("demo_msg_title", "Wersja demonstracyjna"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }
                else
                {
                    // Można zaimportować tylko jeden zestaw
                    int remainingSets = 2 - currentSetCount;
                    // remainingSets can only be 1 or 2 here, so this message shows exactly when
                    // one user set already exists.
                    if (remainingSets < 2)
                    {
                        MessageBox.Show(
                            string.Format(GetText("demo_msg_import_limited_space",
                                "W wersji demonstracyjnej możesz zaimportować maksymalnie {0} zestaw(ów) z maksymalnie {1} etykietami w każdym.\n\nAby importować więcej danych, zakup pełną wersję wtyczki SmartLabel."), remainingSets, 5),
                            GetText("demo_msg_title", "Wersja demonstracyjna"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                    }
                }
            }
            
            using (var openDialog = new OpenFileDialog())
            {
                openDialog.Filter = "CSV Files (*.csv)|*.csv";
                openDialog.DefaultExt = "csv";
                DialogResult result = owner != null ? openDialog.ShowDialog(owner) : openDialog.ShowDialog();
                
                if (result == DialogResult.OK)
                {
                    // Only the grid is reloaded after the import.
                    plugin.ImportFromCSV(openDialog.FileName);
                    LoadLabels();
                }
            }
        }

        /// <summary>
        /// Adds a parameter sum column. The parameter name goes into the plugin's
        /// SelectedSumParameters list, which LoadLabels and the table export read for every set. A
        /// name that is already in the list is refused.
        /// </summary>
        private void BtnAddColumn_Click(object sender, EventArgs e)
        {
            var currentSet = plugin.GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
            {
                MessageBox.Show(GetText("msg_cannot_add_column_none", "Nie można dodawać kolumn do zestawu <brak>. Utwórz nowy zestaw."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (var addColumnDialog = new AddColumnDialog(plugin))
            {
                if (owner != null)
                    addColumnDialog.ShowDialog(owner);
                else
                    addColumnDialog.ShowDialog();
                    
                if (addColumnDialog.DialogResult == DialogResult.OK && !string.IsNullOrEmpty(addColumnDialog.SelectedParameter))
                {
                    if (!plugin.SelectedSumParameters.Contains(addColumnDialog.SelectedParameter))
                    {
                        plugin.SelectedSumParameters.Add(addColumnDialog.SelectedParameter);
                        // Only labels of the current set get a zero entry here. For labels with no
                        // entry, LoadLabels shows 0.00 anyway.
                        foreach (var label in currentSet.Labels.Values)
                        {
                            if (!label.ParameterSums.ContainsKey(addColumnDialog.SelectedParameter))
                            {
                                label.ParameterSums[addColumnDialog.SelectedParameter] = 0;
                            }
                        }
                        // Counts are recomputed so the new column shows real sums after the
                        // reload.
                        plugin.UpdateLabelCounts();
                        LoadLabels();
                    }
                    else
                    {
                        MessageBox.Show(GetText("msg_column_already_added", "Ten parametr został już dodany."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a sum column chosen in a dialog. Only the name is taken out of
        /// SelectedSumParameters, and any ParameterSums entries already stored on labels are kept.
        /// </summary>
        private void BtnRemoveColumn_Click(object sender, EventArgs e)
        {
            if (plugin.SelectedSumParameters.Count == 0)
            {
                MessageBox.Show(GetText("msg_no_columns_to_remove", "Brak kolumn do usunięcia."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (var removeColumnDialog = new RemoveColumnDialog(plugin))
            {
                if (owner != null)
                    removeColumnDialog.ShowDialog(owner);
                else
                    removeColumnDialog.ShowDialog();
                    
                if (removeColumnDialog.DialogResult == DialogResult.OK && !string.IsNullOrEmpty(removeColumnDialog.SelectedParameter))
                {
                    plugin.SelectedSumParameters.Remove(removeColumnDialog.SelectedParameter);
                    LoadLabels();
                }
            }
        }

        /// <summary>
        /// After the plugin changes visibility, the reload makes the visibility checkboxes match
        /// its state.
        /// </summary>
        private void BtnShowAll_Click(object sender, EventArgs e)
        {
            plugin.ShowAllElements();
            LoadLabels();
        }

        private void BtnHideAll_Click(object sender, EventArgs e)
        {
            plugin.HideAllElements();
            LoadLabels();
        }

        /// <summary>
        /// Exports the visible table of the current set. The suggested file name holds the set name
        /// and a timestamp.
        /// </summary>
        private void BtnExportTable_Click(object sender, EventArgs e)
        {
            using (var saveDialog = new SaveFileDialog())
            {
                saveDialog.Filter = "CSV Files (*.csv)|*.csv";
                saveDialog.DefaultExt = "csv";
                saveDialog.FileName = $"SmartLabel_Tabela_{plugin.GetCurrentLabelSetName()}_{DateTime.Now:yyyyMMdd_HHmmss}.csv";
                DialogResult result = owner != null ? saveDialog.ShowDialog(owner) : saveDialog.ShowDialog();
                
                if (result == DialogResult.OK)
                {
                    ExportTableToCSV(saveDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Writes the current set's labels to a UTF-8 CSV file, sorted by name as in the grid, with
        /// one header line and one line per label. The unlabeled row is not written. An
        /// unregistered copy writes only name and count. A registered copy also writes each
        /// selected parameter sum. The result message is shown only after the writer is closed, so
        /// the file is complete when the user sees it.
        /// </summary>
        private void ExportTableToCSV(string filePath)
        {
            try
            {
                // W wersji demonstracyjnej eksport tabeli jest uproszczony (tylko nazwy i liczba elementow)
                bool isDemo = !plugin.IsRegistered;
                
                int exportedRows = 0;
                
                // The false argument overwrites any existing file rather than appending to it.
                using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
                {
                    var currentSet = plugin.GetCurrentLabelSet();
                    
                    if (isDemo)
                    {
                        // Tylko nazwy etykiet i liczba elementow
                        writer.WriteLine(GetText("main_col_label", "Etykieta") + "," + GetText("main_col_count", "Liczba"));
                        
                        foreach (var label in currentSet.Labels.Values.OrderBy(l => l.Name))
                        {
                            writer.WriteLine($"{LabelITPluginMain.CsvField(label.Name)},{label.Count}");
                            exportedRows++;
                        }
                    }
                    else
                    {
                        // Pełny eksport jak dotychczas
                        var headerColumns = new List<string> { GetText("main_col_label", "Etykieta"), GetText("main_col_count", "Liczba") };
                        foreach (string param in plugin.SelectedSumParameters)
                        {
                            headerColumns.Add(param);
                        }
                        writer.WriteLine(string.Join(",", headerColumns));
                        
                        foreach (var label in currentSet.Labels.Values.OrderBy(l => l.Name))
                        {
                            var dataColumns = new List<string> { LabelITPluginMain.CsvField(label.Name), label.Count.ToString() };
                            
                            foreach (string param in plugin.SelectedSumParameters)
                            {
                                if (label.ParameterSums.ContainsKey(param))
                                {
                                    // Invariant culture always gives a decimal point. On locales
                                    // that use a decimal comma this keeps the comma as the only
                                    // separator, unlike the grid, which uses the current culture.
                                    dataColumns.Add(label.ParameterSums[param].ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else
                                {
                                    dataColumns.Add("0.00");
                                }
                            }
                            
                            writer.WriteLine(string.Join(",", dataColumns));
                            exportedRows++;
                        }
                    }
                }
                
                if (isDemo)
                {
                    MessageBox.Show(
                        GetText("demo_msg_table_export_limit", "Wersja demonstracyjna ogranicza eksport tabeli do nazw etykiet i liczby elementów.\n\nAby eksportować pełne dane, zakup pełną wersję wtyczki SmartLabel."),
                        GetText("demo_msg_title", "Wersja demonstracyjna"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
                else
                {
                    MessageBox.Show(GetText("msg_table_export_success", "Tabela została wyeksportowana pomyślnie."), GetText("msg_success", "Sukces"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(GetText("msg_table_export_error", "Błąd eksportu tabeli: {0}"), ex.Message), GetText("msg_error", "Błąd"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Adds labels from a text file with one name per line. Each line is trimmed, blank lines
        /// are skipped, and names that already exist in the set are counted as skipped. New names
        /// are added with random colours, and a summary is shown at the end.
        /// </summary>
        private void importData_Click(object sender, EventArgs e)
        {
            var currentSet = plugin.GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
            {
                MessageBox.Show(GetText("msg_cannot_import_to_none", "Nie można importować etykiet do zestawu <brak>. Utwórz nowy zestaw."), GetText("msg_info", "Informacja"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (var openDialog = new OpenFileDialog())
            {
                openDialog.Filter = GetText("file_dialog_text_filter", "Text Files (*.txt;*.csv)|*.txt;*.csv|All Files (*.*)|*.*");
                openDialog.Title = GetText("file_dialog_select_labels", "Wybierz plik z listą etykiet");
                DialogResult result = owner != null ? openDialog.ShowDialog(owner) : openDialog.ShowDialog();
                
                if (result == DialogResult.OK)
                {
                    try
                    {
                        string[] lines = File.ReadAllLines(openDialog.FileName, Encoding.UTF8);
                        int importedCount = 0;
                        int existingCount = 0;
                        
                        List<string> candidates = new List<string>();
                        foreach (string line in lines)
                        {
                            string labelName = line.Trim();
                            if (string.IsNullOrWhiteSpace(labelName)) continue;
                            
                            if (currentSet.Labels.ContainsKey(labelName))
                            {
                                existingCount++;
                            }
                            else
                            {
                                candidates.Add(labelName);
                            }
                        }

                        // Wersja demonstracyjna - import ograniczony do 5 losowych
                        if (!plugin.IsRegistered && candidates.Count > 0)
                        {
                            int availableSpace = 5 - currentSet.Labels.Count;
                            if (availableSpace <= 0)
                            {
                                MessageBox.Show(
                                    string.Format(GetText("demo_msg_max_labels_per_set", "Wersja demonstracyjna ogranicza liczbę etykiet do {0} w jednym zestawie.\n\nAby dodawać więcej etykiet, zakup pełną wersję wtyczki SmartLabel."), 5),
                                    GetText("demo_msg_title", "Wersja demonstracyjna"),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                                return;
                            }
                            
                            if (candidates.Count > availableSpace)
                            {
                                int originalCount = candidates.Count;
                                // Wylosuj dostępną liczbę etykiet
                                var random_local = new Random();
                                // Ordering by a fresh random number per item shuffles the list
                                // before Take keeps the first availableSpace names.
                                candidates = candidates.OrderBy(x => random_local.Next()).Take(availableSpace).ToList();
                                
                                existingCount += (originalCount - availableSpace); // Dodajemy pominięte do liczby istniejących/pominiętych

                            }
                        }

                        foreach (string labelName in candidates)
                        {
                            // Next(50, 256) gives each channel a value from 50 to 255, which keeps
                            // generated colours away from near-black.
                            Color labelColor = Color.FromArgb(
                                random.Next(50, 256),
                                random.Next(50, 256),
                                random.Next(50, 256)
                            );
                            plugin.AddLabel(labelName, labelColor);
                            importedCount++;
                        }
                        
                        // The grid is reloaded once, after every label has been added.
                        LoadLabels();

                        // In the demo, whenever there were new names the limit warning replaces
                        // the import summary.
                        if (!plugin.IsRegistered && candidates.Count > 0)
                        {
                            MessageBox.Show(
                                string.Format(GetText("demo_msg_import_labels_limit", "Wersja demonstracyjna ogranicza import etykiet do {0} losowych pozycji.\n\nAby importować wszystkie etykiety, zakup pełną wersję wtyczki SmartLabel."), 5), 
                                GetText("demo_msg_title", "Wersja demonstracyjna"), 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Warning);
                        }
                        else
                        {
                            string message = string.Format(GetText("msg_import_complete", "Dodano {0} nowych etykiet."), importedCount);
                            if (existingCount > 0)
                            {
                                message += string.Format(GetText("msg_import_skipped", "\nPominięto {0} etykiet (już istnieją)."), existingCount);
                            }
                            MessageBox.Show(message, GetText("import_title", "Import zakończony"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A read failure or an error while adding labels is shown as an error
                        // message. Labels added before the failure stay in the set.
                        MessageBox.Show(string.Format(GetText("msg_import_error", "Błąd podczas importu etykiet: {0}"), ex.Message), GetText("msg_error", "Błąd"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// This handler and the empty label click handlers below are wired in InitializeComponent,
        /// so removing one means removing its wiring there too.
        /// </summary>
        private void ProgressForm_Load(object sender, EventArgs e)
        {

        }

        private void lblLabels_Click(object sender, EventArgs e)
        {

        }

        private void lblAssign_Click(object sender, EventArgs e)
        {

        }

        private void lblSearch_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Creates the tooltip component on its own rather than in the components container, which
        /// is why Dispose frees it directly. The delays are in milliseconds: 500 before the first
        /// tip appears, 5000 that it stays visible, and 100 when moving between controls.
        /// </summary>
        private void InitializeTooltips()
        {
            toolTip = new ToolTip();
            toolTip.AutoPopDelay = 5000;
            toolTip.InitialDelay = 500;
            toolTip.ReshowDelay = 100;
            toolTip.SetToolTip(cmbLabelSet, GetText("tooltip_select_labelset", "Wybierz aktywny zestaw etykiet"));
            toolTip.SetToolTip(btnAddLabelSet, GetText("tooltip_add_labelset", "Utwórz nowy zestaw etykiet"));
            toolTip.SetToolTip(btnDeleteLabelSet, GetText("tooltip_delete_labelset", "Usuń aktualnie wybrany zestaw etykiet"));
            toolTip.SetToolTip(btnExport, GetText("tooltip_export_csv", "Eksportuj wszystkie zestawy etykiet do pliku CSV"));
            toolTip.SetToolTip(btnImport, GetText("tooltip_import_csv", "Importuj zestawy etykiet z pliku CSV"));
            toolTip.SetToolTip(btnAdd, GetText("tooltip_add_label", "Dodaj nową etykietę do aktualnego zestawu"));
            toolTip.SetToolTip(btnRemove, GetText("tooltip_remove_label", "Usuń wybraną etykietę z zestawu"));
            toolTip.SetToolTip(importData, GetText("tooltip_import_labels", "Importuj listę etykiet z pliku tekstowego"));
            toolTip.SetToolTip(btnAssign, GetText("tooltip_assign", "Przypisz wybraną etykietę do zaznaczonych elementów w modelu"));
            toolTip.SetToolTip(btnRemoveLabel, GetText("tooltip_detach", "Odłącz etykiety od zaznaczonych elementów"));
            toolTip.SetToolTip(btnAutoAssign, GetText("tooltip_auto_assign", "Automatyczne przypisanie etykiet według zdefiniowanych reguł"));
            toolTip.SetToolTip(txtSearch, GetText("tooltip_search", "Wpisz tekst aby przefiltrować listę etykiet"));
            toolTip.SetToolTip(btnShowAll, GetText("tooltip_show_all", "Pokaż wszystkie elementy w modelu"));
            toolTip.SetToolTip(btnHideAll, GetText("tooltip_hide_all", "Ukryj wszystkie elementy w modelu"));
            toolTip.SetToolTip(btnAddColumn, GetText("tooltip_add_column", "Dodaj nową kolumnę z parametrem do tabeli"));
            toolTip.SetToolTip(btnRemoveColumn, GetText("tooltip_remove_column", "Usuń kolumnę z tabeli"));
            toolTip.SetToolTip(btnSelectInModel, GetText("tooltip_select_in_model", "Zaznacz w modelu elementy z wybranych etykiet"));
            toolTip.SetToolTip(btnExportTable, GetText("tooltip_export_table", "Eksportuj aktualną tabelę do pliku CSV"));
        }

        /// <summary>
        /// Colours the four panels, then styles the buttons and caches their images, then styles
        /// the grid. The order of these steps does not matter to one another, but it must all
        /// happen before the first LoadLabels.
        /// </summary>
        private void StylePanels()
        {
            // Label set panel: blue theme
            labelSetPanel.BackColor = Color.FromArgb(240, 248, 255); // AliceBlue
            
            // Action panel: green theme
            actionPanel.BackColor = Color.FromArgb(245, 255, 250); // Mint
            
            // Table/visibility panel: yellow theme
            tablePanel.BackColor = Color.FromArgb(255, 255, 240); // Ivory
            
            // Neutral theme for bottom panel
            bottomPanel.BackColor = Color.FromArgb(248, 248, 248);
            
            // Style buttons
            foreach (Control control in this.Controls)
            {
                // StyleButtonsRecursive looks only at the children of the control it is given, so
                // the form's own top-level controls are never checked as buttons. Every button
                // here sits inside a panel, which the walk does reach.
                StyleButtonsRecursive(control);
            }

            // Style DataGridView
            StyleDataGrid();
        }

        /// <summary>
        /// Walks the control tree, giving each button the standard flat style and a hand cursor.
        /// Buttons are not searched for children. Only the first image found for a button is
        /// cached, so later calls never replace a cached original.
        /// </summary>
        private void StyleButtonsRecursive(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                if (control is Button btn)
                {
                    btn.FlatStyle = FlatStyle.Standard;
                    btn.Cursor = Cursors.Hand;
                    
                    if (btn.Image != null && !buttonOriginalImages.ContainsKey(btn))
                    {
                        buttonOriginalImages[btn] = btn.Image;
                    }
                }
                else if (control.HasChildren)
                {
                    StyleButtonsRecursive(control);
                }
            }
        }

        /// <summary>
        /// Sets the grid's background, selection colours and a light grey for alternate rows. The
        /// alternate rows lie under the null-Tag rows as well.
        /// </summary>
        private void StyleDataGrid()
        {
            if (gridLabels != null)
            {
                gridLabels.BackgroundColor = Color.White;
                gridLabels.DefaultCellStyle.SelectionBackColor = SystemColors.Highlight;
                gridLabels.DefaultCellStyle.SelectionForeColor = SystemColors.HighlightText;
                gridLabels.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(245, 245, 245);
            }
        }

        private void lblEditTable_Click(object sender, EventArgs e)
        {

        }

        private void lblVisibility_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Frees the tooltip, which is not in the components container, and the grey copies made by
        /// UpdateButtonVisualState. A button whose current image is not its cached original is
        /// showing such a copy, so only that image is disposed. The originals came from the
        /// resources and are left alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (toolTip != null)
                {
                    toolTip.Dispose();
                    toolTip = null;
                }
                
                // Dispose cached button images
                if (buttonOriginalImages != null)
                {
                    // The keys are copied into a list before the loop, so the loop does not run
                    // over the live key collection of the dictionary it clears afterwards.
                    foreach (var btn in new List<Button>(buttonOriginalImages.Keys))
                    {
                        if (btn != null && btn.Image != null && btn.Image != buttonOriginalImages[btn])
                        {
                            btn.Image.Dispose();
                        }
                    }
                    buttonOriginalImages.Clear();
                }
            }
            // Base disposal runs last and disposes the child controls, including the buttons still
            // showing their original images.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docked at the bottom, it holds the search box and the table export button.
        /// </summary>
        private Panel bottomPanel;
        private Panel actionPanel;
        private Panel labelSetPanel;
        private DataGridView gridLabels;
        private Button btnAdd;
        private Button btnRemove;
        private Button btnExport;
        private Button btnImport;
        private Button btnAssign;
        private Button btnRemoveLabel;
        private Button btnAddColumn;
        private Button btnRemoveColumn;
        private Button btnExportTable;
        private Button btnSelectInModel;
        private Button btnShowAll;
        private Button btnHideAll;
        private ComboBox cmbLabelSet;
        private Button btnAddLabelSet;
        private Button btnDeleteLabelSet;
        private Label lblLabelSet;
        /// <summary>
        /// Holds the table-edit and visibility buttons. The search box sits in bottomPanel.
        /// </summary>
        private Panel tablePanel;
        private TextBox txtSearch;
        private Label lblSearch;
        private Button btnAutoAssign;
        /// <summary>
        /// Created in InitializeTooltips rather than in InitializeComponent.
        /// </summary>
        private ToolTip toolTip;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Button for importing plain label lists, handled by importData_Click.
        /// </summary>
        private Button importData;
        /// <summary>
        /// Section headings whose texts ApplyTranslations sets.
        /// </summary>
        private Label lblLabels;
        private Label lblAssign;
        private Label lblVisibility;
        private Label lblEditTable;

        /// <summary>
        /// Creates the controls, loads the button images and icon from the form's resources, and
        /// wires every event except CellPainting. Some buttons start disabled until the first
        /// UpdateButtonStates. The grid is added to the form first and the bottom panel last.
        /// Docking is laid out from the last-added control backwards, so the bottom panel and the
        /// three top panels take their strips first and the grid fills what is left.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressForm));
            this.btnSelectInModel = new Button();
            this.btnRemoveLabel = new Button();
            this.btnAssign = new Button();
            this.btnRemove = new Button();
            this.btnAdd = new Button();
            this.labelSetPanel = new Panel();
            this.btnImport = new Button();
            this.btnExport = new Button();
            this.btnDeleteLabelSet = new Button();
            this.btnAddLabelSet = new Button();
            this.cmbLabelSet = new ComboBox();
            this.lblLabelSet = new Label();
            this.bottomPanel = new Panel();
            this.btnExportTable = new Button();
            this.lblSearch = new Label();
            this.txtSearch = new TextBox();
            this.lblEditTable = new Label();
            this.btnRemoveColumn = new Button();
            this.btnAddColumn = new Button();
            this.btnShowAll = new Button();
            this.btnHideAll = new Button();
            this.actionPanel = new Panel();
            this.lblAssign = new Label();
            this.lblLabels = new Label();
            this.btnAutoAssign = new Button();
            this.importData = new Button();
            this.gridLabels = new DataGridView();
            this.tablePanel = new Panel();
            this.lblVisibility = new Label();
            this.labelSetPanel.SuspendLayout();
            this.bottomPanel.SuspendLayout();
            this.actionPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridLabels)).BeginInit();
            this.tablePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSelectInModel
            // 
            this.btnSelectInModel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnSelectInModel.Enabled = false;
            this.btnSelectInModel.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.btnSelectInModel.Image = ((Image)(resources.GetObject("btnSelectInModel.Image")));
            this.btnSelectInModel.Location = new Point(656, 44);
            this.btnSelectInModel.Margin = new Padding(4, 5, 4, 5);
            this.btnSelectInModel.Name = "btnSelectInModel";
            this.btnSelectInModel.Size = new Size(170, 55);
            this.btnSelectInModel.TabIndex = 5;
            this.btnSelectInModel.Text = "Zaznacz w Modelu";
            this.btnSelectInModel.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnSelectInModel.UseVisualStyleBackColor = true;
            this.btnSelectInModel.Click += new EventHandler(this.BtnSelectInModel_Click);
            // 
            // btnRemoveLabel
            // 
            this.btnRemoveLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnRemoveLabel.Enabled = false;
            this.btnRemoveLabel.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.btnRemoveLabel.Image = ((Image)(resources.GetObject("btnRemoveLabel.Image")));
            this.btnRemoveLabel.Location = new Point(834, 41);
            this.btnRemoveLabel.Margin = new Padding(4, 5, 4, 5);
            this.btnRemoveLabel.Name = "btnRemoveLabel";
            this.btnRemoveLabel.Size = new Size(170, 55);
            this.btnRemoveLabel.TabIndex = 3;
            this.btnRemoveLabel.Text = "Odłącz";
            this.btnRemoveLabel.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnRemoveLabel.UseVisualStyleBackColor = true;
            this.btnRemoveLabel.Click += new EventHandler(this.BtnRemoveLabel_Click);
            // 
            // btnAssign
            // 
            this.btnAssign.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnAssign.Enabled = false;
            this.btnAssign.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.btnAssign.Image = ((Image)(resources.GetObject("btnAssign.Image")));
            this.btnAssign.Location = new Point(656, 41);
            this.btnAssign.Margin = new Padding(4, 5, 4, 5);
            this.btnAssign.Name = "btnAssign";
            this.btnAssign.Size = new Size(170, 55);
            this.btnAssign.TabIndex = 2;
            this.btnAssign.Text = "Przypisz";
            this.btnAssign.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnAssign.UseVisualStyleBackColor = true;
            this.btnAssign.Click += new EventHandler(this.BtnAssign_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.btnRemove.Image = ((Image)(resources.GetObject("btnRemove.Image")));
            this.btnRemove.Location = new Point(211, 41);
            this.btnRemove.Margin = new Padding(4, 5, 4, 5);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new Size(170, 55);
            this.btnRemove.TabIndex = 1;
            this.btnRemove.Text = "Usuń";
            this.btnRemove.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new EventHandler(this.BtnRemove_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.btnAdd.Image = ((Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.Location = new Point(33, 41);
            this.btnAdd.Margin = new Padding(4, 5, 4, 5);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new Size(170, 55);
            this.btnAdd.TabIndex = 0;
            this.btnAdd.Text = "Dodaj";
            this.btnAdd.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new EventHandler(this.BtnAdd_Click);
            // 
            // labelSetPanel
            // 
            this.labelSetPanel.Controls.Add(this.btnImport);
            this.labelSetPanel.Controls.Add(this.btnExport);
            this.labelSetPanel.Controls.Add(this.btnDeleteLabelSet);
            this.labelSetPanel.Controls.Add(this.btnAddLabelSet);
            this.labelSetPanel.Controls.Add(this.cmbLabelSet);
            this.labelSetPanel.Controls.Add(this.lblLabelSet);
            this.labelSetPanel.Dock = DockStyle.Top;
            this.labelSetPanel.Location = new Point(0, 0);
            this.labelSetPanel.Margin = new Padding(4, 5, 4, 5);
            this.labelSetPanel.Name = "labelSetPanel";
            this.labelSetPanel.Padding = new Padding(15, 8, 15, 8);
            this.labelSetPanel.Size = new Size(1200, 148);
            this.labelSetPanel.TabIndex = 4;
            // 
            // btnImport
            // 
            this.btnImport.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnImport.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.btnImport.Image = ((Image)(resources.GetObject("btnImport.Image")));
            this.btnImport.Location = new Point(977, 14);
            this.btnImport.Margin = new Padding(4, 5, 4, 5);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new Size(204, 55);
            this.btnImport.TabIndex = 5;
            this.btnImport.Text = "Importuj CSV";
            this.btnImport.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new EventHandler(this.BtnImport_Click);
            // 
            // btnExport
            // 
            this.btnExport.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnExport.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.btnExport.Image = ((Image)(resources.GetObject("btnExport.Image")));
            this.btnExport.Location = new Point(977, 74);
            this.btnExport.Margin = new Padding(4, 5, 4, 5);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new Size(204, 55);
            this.btnExport.TabIndex = 4;
            this.btnExport.Text = "Eksportuj CSV";
            this.btnExport.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new EventHandler(this.BtnExport_Click);
            // 
            // btnDeleteLabelSet
            // 
            this.btnDeleteLabelSet.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.btnDeleteLabelSet.Image = ((Image)(resources.GetObject("btnDeleteLabelSet.Image")));
            this.btnDeleteLabelSet.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnDeleteLabelSet.Location = new Point(238, 60);
            this.btnDeleteLabelSet.Margin = new Padding(4, 5, 4, 5);
            this.btnDeleteLabelSet.Name = "btnDeleteLabelSet";
            this.btnDeleteLabelSet.Padding = new Padding(15, 0, 0, 0);
            this.btnDeleteLabelSet.Size = new Size(210, 69);
            this.btnDeleteLabelSet.TabIndex = 3;
            this.btnDeleteLabelSet.Text = "Usuń Zestaw";
            this.btnDeleteLabelSet.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnDeleteLabelSet.UseVisualStyleBackColor = true;
            this.btnDeleteLabelSet.Click += new EventHandler(this.BtnDeleteLabelSet_Click);
            // 
            // btnAddLabelSet
            // 
            this.btnAddLabelSet.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.btnAddLabelSet.Image = ((Image)(resources.GetObject("btnAddLabelSet.Image")));
            this.btnAddLabelSet.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnAddLabelSet.Location = new Point(20, 60);
            this.btnAddLabelSet.Margin = new Padding(4, 5, 4, 5);
            this.btnAddLabelSet.Name = "btnAddLabelSet";
            this.btnAddLabelSet.Padding = new Padding(15, 0, 0, 0);
            this.btnAddLabelSet.Size = new Size(210, 69);
            this.btnAddLabelSet.TabIndex = 2;
            this.btnAddLabelSet.Text = "Nowy Zestaw";
            this.btnAddLabelSet.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnAddLabelSet.UseVisualStyleBackColor = true;
            this.btnAddLabelSet.Click += new EventHandler(this.BtnAddLabelSet_Click);
            // 
            // cmbLabelSet
            // 
            this.cmbLabelSet.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.cmbLabelSet.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbLabelSet.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.cmbLabelSet.FormattingEnabled = true;
            this.cmbLabelSet.Location = new Point(20, 17);
            this.cmbLabelSet.Margin = new Padding(4, 5, 4, 5);
            this.cmbLabelSet.Name = "cmbLabelSet";
            this.cmbLabelSet.Size = new Size(611, 33);
            this.cmbLabelSet.TabIndex = 1;
            this.cmbLabelSet.SelectedIndexChanged += new EventHandler(this.CmbLabelSet_SelectedIndexChanged);
            // 
            // lblLabelSet
            // 
            this.lblLabelSet.AutoSize = true;
            this.lblLabelSet.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.lblLabelSet.Location = new Point(20, 20);
            this.lblLabelSet.Margin = new Padding(4, 0, 4, 0);
            this.lblLabelSet.Name = "lblLabelSet";
            this.lblLabelSet.Size = new Size(208, 25);
            this.lblLabelSet.TabIndex = 0;
            this.lblLabelSet.Text = "ZESTAW ETYKIET:";
            // 
            // bottomPanel
            // 
            this.bottomPanel.Controls.Add(this.btnExportTable);
            this.bottomPanel.Controls.Add(this.lblSearch);
            this.bottomPanel.Controls.Add(this.txtSearch);
            this.bottomPanel.Dock = DockStyle.Bottom;
            this.bottomPanel.Location = new Point(0, 767);
            this.bottomPanel.Margin = new Padding(4, 5, 4, 5);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Padding = new Padding(15);
            this.bottomPanel.Size = new Size(1200, 75);
            this.bottomPanel.TabIndex = 1;
            // 
            // btnExportTable
            // 
            this.btnExportTable.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnExportTable.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.btnExportTable.Image = ((Image)(resources.GetObject("btnExportTable.Image")));
            this.btnExportTable.Location = new Point(1017, 10);
            this.btnExportTable.Margin = new Padding(4, 5, 4, 5);
            this.btnExportTable.Name = "btnExportTable";
            this.btnExportTable.Size = new Size(170, 55);
            this.btnExportTable.TabIndex = 2;
            this.btnExportTable.Text = "Eksportuj Tabelę";
            this.btnExportTable.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnExportTable.UseVisualStyleBackColor = true;
            this.btnExportTable.Click += new EventHandler(this.BtnExportTable_Click);
            // 
            // lblSearch
            // 
            this.lblSearch.AutoSize = true;
            this.lblSearch.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.lblSearch.Location = new Point(29, 19);
            this.lblSearch.Name = "lblSearch";
            this.lblSearch.Size = new Size(91, 22);
            this.lblSearch.TabIndex = 0;
            this.lblSearch.Text = "Wyszukaj:";
            this.lblSearch.Click += new EventHandler(this.lblSearch_Click);
            // 
            // txtSearch
            // 
            this.txtSearch.Location = new Point(131, 18);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new Size(250, 26);
            this.txtSearch.TabIndex = 1;
            this.txtSearch.TextChanged += new EventHandler(this.TxtSearch_TextChanged);
            // 
            // lblEditTable
            // 
            this.lblEditTable.AutoSize = true;
            this.lblEditTable.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.lblEditTable.Location = new Point(28, 14);
            this.lblEditTable.Margin = new Padding(4, 0, 4, 0);
            this.lblEditTable.Name = "lblEditTable";
            this.lblEditTable.Size = new Size(179, 25);
            this.lblEditTable.TabIndex = 8;
            this.lblEditTable.Text = "EDYCJA TABELI";
            this.lblEditTable.Click += new EventHandler(this.lblEditTable_Click);
            // 
            // btnRemoveColumn
            // 
            this.btnRemoveColumn.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.btnRemoveColumn.Image = ((Image)(resources.GetObject("btnRemoveColumn.Image")));
            this.btnRemoveColumn.Location = new Point(211, 44);
            this.btnRemoveColumn.Margin = new Padding(4, 5, 4, 5);
            this.btnRemoveColumn.Name = "btnRemoveColumn";
            this.btnRemoveColumn.Size = new Size(170, 55);
            this.btnRemoveColumn.TabIndex = 1;
            this.btnRemoveColumn.Text = "Usuń Kolumnę";
            this.btnRemoveColumn.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnRemoveColumn.UseVisualStyleBackColor = true;
            this.btnRemoveColumn.Click += new EventHandler(this.BtnRemoveColumn_Click);
            // 
            // btnAddColumn
            // 
            this.btnAddColumn.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.btnAddColumn.Image = ((Image)(resources.GetObject("btnAddColumn.Image")));
            this.btnAddColumn.Location = new Point(33, 44);
            this.btnAddColumn.Margin = new Padding(4, 5, 4, 5);
            this.btnAddColumn.Name = "btnAddColumn";
            this.btnAddColumn.Size = new Size(170, 55);
            this.btnAddColumn.TabIndex = 0;
            this.btnAddColumn.Text = "Dodaj Kolumnę";
            this.btnAddColumn.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnAddColumn.UseVisualStyleBackColor = true;
            this.btnAddColumn.Click += new EventHandler(this.BtnAddColumn_Click);
            // 
            // btnShowAll
            // 
            this.btnShowAll.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnShowAll.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.btnShowAll.Image = ((Image)(resources.GetObject("btnShowAll.Image")));
            this.btnShowAll.Location = new Point(834, 44);
            this.btnShowAll.Margin = new Padding(4, 5, 4, 5);
            this.btnShowAll.Name = "btnShowAll";
            this.btnShowAll.Size = new Size(170, 55);
            this.btnShowAll.TabIndex = 3;
            this.btnShowAll.Text = "Pokaż wszystkie";
            this.btnShowAll.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnShowAll.UseVisualStyleBackColor = true;
            this.btnShowAll.Click += new EventHandler(this.BtnShowAll_Click);
            // 
            // btnHideAll
            // 
            this.btnHideAll.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnHideAll.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.btnHideAll.Image = ((Image)(resources.GetObject("btnHideAll.Image")));
            this.btnHideAll.Location = new Point(1011, 44);
            this.btnHideAll.Margin = new Padding(4, 5, 4, 5);
            this.btnHideAll.Name = "btnHideAll";
            this.btnHideAll.Size = new Size(170, 55);
            this.btnHideAll.TabIndex = 4;
            this.btnHideAll.Text = "Ukryj wszystkie";
            this.btnHideAll.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnHideAll.UseVisualStyleBackColor = true;
            this.btnHideAll.Click += new EventHandler(this.BtnHideAll_Click);
            // 
            // actionPanel
            // 
            this.actionPanel.Controls.Add(this.lblAssign);
            this.actionPanel.Controls.Add(this.lblLabels);
            this.actionPanel.Controls.Add(this.btnAutoAssign);
            this.actionPanel.Controls.Add(this.importData);
            this.actionPanel.Controls.Add(this.btnRemoveLabel);
            this.actionPanel.Controls.Add(this.btnAssign);
            this.actionPanel.Controls.Add(this.btnAdd);
            this.actionPanel.Controls.Add(this.btnRemove);
            this.actionPanel.Dock = DockStyle.Top;
            this.actionPanel.Location = new Point(0, 148);
            this.actionPanel.Margin = new Padding(4, 5, 4, 5);
            this.actionPanel.Name = "actionPanel";
            this.actionPanel.Padding = new Padding(15, 8, 15, 8);
            this.actionPanel.Size = new Size(1200, 109);
            this.actionPanel.TabIndex = 2;
            // 
            // lblAssign
            // 
            this.lblAssign.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblAssign.AutoSize = true;
            this.lblAssign.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.lblAssign.ForeColor = Color.FromArgb(70, 70, 70);
            this.lblAssign.Location = new Point(651, 11);
            this.lblAssign.Margin = new Padding(4, 0, 4, 0);
            this.lblAssign.Name = "lblAssign";
            this.lblAssign.Size = new Size(226, 25);
            this.lblAssign.TabIndex = 7;
            this.lblAssign.Text = "PRZYPISZ ETYKIETĘ";
            this.lblAssign.Click += new EventHandler(this.lblAssign_Click);
            // 
            // lblLabels
            // 
            this.lblLabels.AutoSize = true;
            this.lblLabels.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.lblLabels.Location = new Point(28, 11);
            this.lblLabels.Margin = new Padding(4, 0, 4, 0);
            this.lblLabels.Name = "lblLabels";
            this.lblLabels.Size = new Size(117, 25);
            this.lblLabels.TabIndex = 6;
            this.lblLabels.Text = "ETYKIETY";
            this.lblLabels.Click += new EventHandler(this.lblLabels_Click);
            // 
            // btnAutoAssign
            // 
            this.btnAutoAssign.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnAutoAssign.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.btnAutoAssign.Image = ((Image)(resources.GetObject("btnAutoAssign.Image")));
            this.btnAutoAssign.Location = new Point(1011, 41);
            this.btnAutoAssign.Name = "btnAutoAssign";
            this.btnAutoAssign.Size = new Size(170, 55);
            this.btnAutoAssign.TabIndex = 2;
            this.btnAutoAssign.Text = "Auto-przypisanie";
            this.btnAutoAssign.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.btnAutoAssign.UseVisualStyleBackColor = true;
            this.btnAutoAssign.Click += new EventHandler(this.BtnAutoAssign_Click);
            // 
            // importData
            // 
            this.importData.Font = new Font("Microsoft Sans Serif", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.importData.Image = ((Image)(resources.GetObject("importData.Image")));
            this.importData.Location = new Point(389, 41);
            this.importData.Margin = new Padding(4, 5, 4, 5);
            this.importData.Name = "importData";
            this.importData.Size = new Size(170, 55);
            this.importData.TabIndex = 4;
            this.importData.Text = "Importuj";
            this.importData.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.importData.UseVisualStyleBackColor = true;
            this.importData.Click += new EventHandler(this.importData_Click);
            // 
            // gridLabels
            // 
            this.gridLabels.AllowUserToAddRows = false;
            this.gridLabels.AllowUserToDeleteRows = false;
            this.gridLabels.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.gridLabels.BackgroundColor = Color.White;
            this.gridLabels.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridLabels.Dock = DockStyle.Fill;
            this.gridLabels.Location = new Point(0, 368);
            this.gridLabels.Margin = new Padding(4, 5, 4, 5);
            this.gridLabels.Name = "gridLabels";
            this.gridLabels.RowHeadersVisible = false;
            this.gridLabels.RowHeadersWidth = 62;
            this.gridLabels.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.gridLabels.Size = new Size(1200, 399);
            this.gridLabels.TabIndex = 3;
            this.gridLabels.CellClick += new DataGridViewCellEventHandler(this.GridLabels_CellClick);
            this.gridLabels.CellContentClick += new DataGridViewCellEventHandler(this.GridLabels_CellContentClick);
            this.gridLabels.CellDoubleClick += new DataGridViewCellEventHandler(this.GridLabels_CellDoubleClick);
            this.gridLabels.SelectionChanged += new EventHandler(this.GridLabels_SelectionChanged);
            // 
            // tablePanel
            // 
            this.tablePanel.Controls.Add(this.lblEditTable);
            this.tablePanel.Controls.Add(this.lblVisibility);
            this.tablePanel.Controls.Add(this.btnSelectInModel);
            this.tablePanel.Controls.Add(this.btnRemoveColumn);
            this.tablePanel.Controls.Add(this.btnShowAll);
            this.tablePanel.Controls.Add(this.btnHideAll);
            this.tablePanel.Controls.Add(this.btnAddColumn);
            this.tablePanel.Dock = DockStyle.Top;
            this.tablePanel.Location = new Point(0, 257);
            this.tablePanel.Name = "tablePanel";
            this.tablePanel.Padding = new Padding(15, 8, 15, 8);
            this.tablePanel.Size = new Size(1200, 111);
            this.tablePanel.TabIndex = 4;
            // 
            // lblVisibility
            // 
            this.lblVisibility.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblVisibility.AutoSize = true;
            this.lblVisibility.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.lblVisibility.ForeColor = Color.FromArgb(70, 70, 70);
            this.lblVisibility.Location = new Point(651, 14);
            this.lblVisibility.Margin = new Padding(4, 0, 4, 0);
            this.lblVisibility.Name = "lblVisibility";
            this.lblVisibility.Size = new Size(163, 25);
            this.lblVisibility.TabIndex = 8;
            this.lblVisibility.Text = "WIDOCZNOŚĆ";
            this.lblVisibility.Click += new EventHandler(this.lblVisibility_Click);
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new SizeF(9F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1200, 842);
            this.Controls.Add(this.gridLabels);
            this.Controls.Add(this.tablePanel);
            this.Controls.Add(this.actionPanel);
            this.Controls.Add(this.labelSetPanel);
            this.Controls.Add(this.bottomPanel);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4, 5, 4, 5);
            this.MinimumSize = new Size(1036, 653);
            this.Name = "ProgressForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "SmartLabel";
            this.Load += new EventHandler(this.ProgressForm_Load);
            this.labelSetPanel.ResumeLayout(false);
            this.labelSetPanel.PerformLayout();
            this.bottomPanel.ResumeLayout(false);
            this.bottomPanel.PerformLayout();
            this.actionPanel.ResumeLayout(false);
            this.actionPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridLabels)).EndInit();
            this.tablePanel.ResumeLayout(false);
            this.tablePanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
