/*
 * Stand-in for the viewer itself, not the viewer's own code: the in-memory model read from a
 * plain-text model file, each object's colour, visibility and selection, the loaded texts, and the
 * groups, buttons and callbacks that the plug-in registers through ApiWrapper. The start program
 * shows this state and runs the callbacks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BIMVision
{
    public class ViewerHost
    {
        public class ModelObject
        {
            public OBJECT_ID Id;
            public string Guid;
            public string Entity;
            public string Name;
            public string Description;
            /// <summary>Property sets in file order: set name and its properties.</summary>
            public List<KeyValuePair<string, List<ApiWrapper.PropertyInfo>>> PropertySets = new List<KeyValuePair<string, List<ApiWrapper.PropertyInfo>>>();
            /// <summary>Null while the object has the viewer's default colour.</summary>
            public ColorRGB? Color;
            public bool Visible = true;
        }

        public class Group
        {
            public string Name;
            public bool Visible = true;
        }

        public class Button
        {
            public int Id;
            public int Group;
            public bool Dropdown;
            public string Text = "";
            public string Tooltip = "";
            public Image Image;
            public Api.callback_fun Callback;
            public List<Button> Children = new List<Button>();
        }

        public List<ModelObject> Objects = new List<ModelObject>();
        public List<OBJECT_ID> Selection = new List<OBJECT_ID>();
        public OBJECT_ID[] Zoomed = new OBJECT_ID[0];
        public bool SelectionColor;
        public string Language = "en";
        public Dictionary<string, string> Texts = new Dictionary<string, string>();

        /// <summary>Group 0 is the viewer's main toolbar.</summary>
        public Dictionary<int, Group> Groups = new Dictionary<int, Group> { { 0, new Group { Name = "" } } };
        public Dictionary<int, Button> Buttons = new Dictionary<int, Button>();
        /// <summary>Buttons added to the right-click menu while it was last opened.</summary>
        public List<Button> ContextButtons = new List<Button>();
        public List<Api.callback_fun> ModelLoadCallbacks = new List<Api.callback_fun>();
        public List<Api.callback_fun> ContextMenuCallbacks = new List<Api.callback_fun>();

        /// <summary>Raised when the plug-in asks for a redraw.</summary>
        public event Action Invalidated;

        private readonly Dictionary<OBJECT_ID, ModelObject> byId = new Dictionary<OBJECT_ID, ModelObject>();
        private int nextId = 1;

        /// <summary>The id handed to a plug-in this viewer loads.</summary>
        public PLUGIN_ID PluginId
        {
            get { return new PLUGIN_ID { host = this }; }
        }

        public ModelObject Find(OBJECT_ID id)
        {
            return byId.TryGetValue(id, out ModelObject o) ? o : null;
        }

        public void Invalidate()
        {
            Invalidated?.Invoke();
        }

        public int AddGroup(string name)
        {
            int id = nextId++;
            Groups[id] = new Group { Name = name };
            return id;
        }

        public int AddButton(int group, Api.callback_fun callback, bool dropdown)
        {
            int id = nextId++;
            Buttons[id] = new Button { Id = id, Group = group, Callback = callback, Dropdown = dropdown };
            return id;
        }

        /// <summary>Buttons shown on the toolbar: those of the main toolbar and of visible groups.</summary>
        public List<Button> ToolbarButtons()
        {
            return Buttons.Values.Where(b => Groups[b.Group].Visible).ToList();
        }

        /// <summary>
        /// Reads the model file: one object per line, fields separated by ';': GUID, IFC entity,
        /// name, description, then Set.Property=value items. A value that parses as a number in
        /// invariant culture becomes vt_double, any other vt_string. Blank lines and lines starting
        /// with '#' are skipped. The model replaces the one before, and the model-load callbacks run.
        /// </summary>
        public void LoadModel(string path)
        {
            Objects.Clear();
            byId.Clear();
            Selection.Clear();
            ulong id = 1;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] f = line.Split(';');
                var o = new ModelObject
                {
                    Id = new OBJECT_ID { id = id++ },
                    Guid = f[0].Trim(),
                    Entity = f.Length > 1 ? f[1].Trim() : "",
                    Name = f.Length > 2 ? f[2].Trim() : "",
                    Description = f.Length > 3 ? f[3].Trim() : ""
                };
                for (int i = 4; i < f.Length; i++)
                {
                    int dot = f[i].IndexOf('.');
                    int eq = f[i].IndexOf('=');
                    if (dot <= 0 || eq < dot)
                        continue;
                    string set = f[i].Substring(0, dot).Trim();
                    var prop = new ApiWrapper.PropertyInfo { name = f[i].Substring(dot + 1, eq - dot - 1).Trim() };
                    string value = f[i].Substring(eq + 1).Trim();
                    if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double num))
                    {
                        prop.value_type = ValueType.vt_double;
                        prop.value.value_num = num;
                    }
                    else
                    {
                        prop.value_type = ValueType.vt_string;
                        prop.value.value_str = value;
                    }
                    int index = o.PropertySets.FindIndex(s => s.Key == set);
                    if (index < 0)
                    {
                        o.PropertySets.Add(new KeyValuePair<string, List<ApiWrapper.PropertyInfo>>(set, new List<ApiWrapper.PropertyInfo>()));
                        index = o.PropertySets.Count - 1;
                    }
                    o.PropertySets[index].Value.Add(prop);
                }
                Objects.Add(o);
                byId[o.Id] = o;
            }
            foreach (var callback in ModelLoadCallbacks.ToList())
                callback();
            Invalidate();
        }

        /// <summary>
        /// Opens the right-click menu: the plug-ins' context-menu callbacks add their buttons anew,
        /// and those buttons are returned.
        /// </summary>
        public List<Button> OpenContextMenu()
        {
            ContextButtons.Clear();
            foreach (var callback in ContextMenuCallbacks.ToList())
                callback();
            return ContextButtons.ToList();
        }
    }
}
