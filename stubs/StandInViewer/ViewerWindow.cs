/*
 * Window of the viewer stand-in, not the viewer's own: the plug-in's toolbar buttons, a
 * multi-select list of the model's objects showing colour, visibility and selection, and the
 * right-click menu built from the plug-in's context-menu buttons. Closing it unloads the plug-in.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BIMVision;

namespace StandInViewer
{
    public class ViewerWindow : Form
    {
        public ViewerHost Host { get; }
        public Plugin Plugin { get; }
        public ToolStrip Toolbar { get; } = new ToolStrip();
        public ListView ObjectList { get; } = new ListView();
        private bool updating;

        public ViewerWindow(ViewerHost host, Plugin plugin, string pluginName)
        {
            Host = host;
            Plugin = plugin;
            Text = "Viewer stand-in - " + pluginName;
            Size = new Size(900, 450);

            ObjectList.Dock = DockStyle.Fill;
            ObjectList.View = View.Details;
            ObjectList.FullRowSelect = true;
            ObjectList.MultiSelect = true;
            ObjectList.HideSelection = false;
            foreach (string column in new[] { "GUID", "Entity", "Name", "Description", "Colour", "Visible", "Selected" })
                ObjectList.Columns.Add(column, column == "GUID" ? 200 : 110);
            ObjectList.SelectedIndexChanged += (s, e) => SelectFromList();
            ObjectList.ContextMenuStrip = new ContextMenuStrip();
            ObjectList.ContextMenuStrip.Opening += (s, e) => e.Cancel = BuildContextMenu() == 0;

            Controls.Add(ObjectList);
            Controls.Add(Toolbar);
            host.Invalidated += RefreshObjects;
            FormClosed += (s, e) => Plugin.OnUnload();
        }

        /// <summary>One toolbar button per plug-in button on a visible group; a click runs its callback.</summary>
        public void BuildToolbar()
        {
            Toolbar.Items.Clear();
            foreach (var button in Host.ToolbarButtons())
            {
                var b = button;
                var item = new ToolStripButton(b.Text, b.Image, (s, e) => b.Callback()) { ToolTipText = b.Tooltip };
                Toolbar.Items.Add(item);
            }
        }

        /// <summary>
        /// Fills the right-click menu from the plug-in's context buttons: each dropdown button
        /// becomes a submenu of its child buttons. Returns the number of top-level items.
        /// </summary>
        public int BuildContextMenu()
        {
            var menu = ObjectList.ContextMenuStrip;
            menu.Items.Clear();
            foreach (var button in Host.OpenContextMenu())
            {
                var b = button;
                var item = new ToolStripMenuItem(b.Text) { ToolTipText = b.Tooltip };
                foreach (var child in b.Children)
                {
                    var c = child;
                    item.DropDownItems.Add(new ToolStripMenuItem(c.Text, c.Image, (s, e) => c.Callback()) { ToolTipText = c.Tooltip });
                }
                if (b.Children.Count == 0)
                    item.Click += (s, e) => b.Callback();
                menu.Items.Add(item);
            }
            return menu.Items.Count;
        }

        /// <summary>Redraws the object list from the model; the list's selection follows the viewer's.</summary>
        public void RefreshObjects()
        {
            updating = true;
            ObjectList.BeginUpdate();
            ObjectList.Items.Clear();
            foreach (var o in Host.Objects)
            {
                bool selected = Host.Selection.Contains(o.Id);
                var c = o.Color;
                var item = new ListViewItem(new[]
                {
                    o.Guid, o.Entity, o.Name, o.Description,
                    c.HasValue ? $"{c.Value.r},{c.Value.g},{c.Value.b}" : "default",
                    o.Visible ? "yes" : "no",
                    selected ? "yes" : "no"
                });
                item.UseItemStyleForSubItems = true;
                item.BackColor = c.HasValue ? Color.FromArgb(c.Value.r, c.Value.g, c.Value.b) : SystemColors.Window;
                item.ForeColor = o.Visible ? SystemColors.WindowText : SystemColors.GrayText;
                item.Tag = o.Id;
                item.Selected = selected;
                ObjectList.Items.Add(item);
            }
            ObjectList.EndUpdate();
            updating = false;
        }

        private void SelectFromList()
        {
            if (updating)
                return;
            Host.Selection = ObjectList.SelectedItems.Cast<ListViewItem>().Select(i => (OBJECT_ID)i.Tag).ToList();
            foreach (ListViewItem item in ObjectList.Items)
                item.SubItems[6].Text = item.Selected ? "yes" : "no";
        }
    }
}
