/*
 * Stand-in for the viewer's API wrapper, not the viewer's own code: every member the plug-in calls,
 * working on the in-memory model and the button and callback registry of the ViewerHost that
 * loaded the plug-in.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace BIMVision
{
    /// <summary>
    /// The plug-in's handle on the viewer; one is made per plug-in from its PLUGIN_ID.
    /// </summary>
    public class ApiWrapper
    {
        public struct ObjectInfo
        {
            public string ifc_entity_name;
            /// <summary>Numeric object kind; every object of the stand-in's model is of kind 0.</summary>
            public int object_type;
            public string name;
            public string description;
            public string global_id;
        }

        public struct ObjectInfo2
        {
            public string global_id;
        }

        public struct PropertySetInfo
        {
            public string name;
        }

        public struct PropertyValue
        {
            public double value_num;
            public string value_str;
        }

        public struct PropertyInfo
        {
            public string name;
            public ValueType value_type;
            public PropertyValue value;
        }

        private readonly ViewerHost host;

        public ApiWrapper(PLUGIN_ID pid)
        {
            host = pid.host;
        }

        // ---- model ----

        public OBJECT_ID[] GetAllObjects()
        {
            return host.Objects.Select(o => o.Id).ToArray();
        }

        public ObjectInfo[] GetObjectInfo(OBJECT_ID[] ids)
        {
            return ids.Select(id => host.Find(id)).Select(o => o == null ? new ObjectInfo() : new ObjectInfo
            {
                ifc_entity_name = o.Entity,
                name = o.Name,
                description = o.Description,
                global_id = o.Guid
            }).ToArray();
        }

        public ObjectInfo2[] GetObjectInfo2(OBJECT_ID[] ids)
        {
            return ids.Select(id => new ObjectInfo2 { global_id = host.Find(id)?.Guid }).ToArray();
        }

        public PropertySetInfo[] GetPropertySets(OBJECT_ID id)
        {
            var o = host.Find(id);
            return o == null ? null : o.PropertySets.Select(s => new PropertySetInfo { name = s.Key }).ToArray();
        }

        public PropertyInfo[] GetProperties(OBJECT_ID id, uint setIndex)
        {
            var o = host.Find(id);
            if (o == null || setIndex >= o.PropertySets.Count)
                return null;
            return o.PropertySets[(int)setIndex].Value.ToArray();
        }

        // ---- selection, colour and visibility ----

        public OBJECT_ID[] GetSelected()
        {
            return host.Selection.ToArray();
        }

        public void SelectMany(OBJECT_ID[] ids, SelectType type)
        {
            host.Selection = ids.Where(id => host.Find(id) != null).ToList();
        }

        public void ZoomToObjects(OBJECT_ID[] ids, uint count)
        {
            host.Zoomed = ids.Take((int)count).ToArray();
        }

        public void UseSelectionColor(bool use)
        {
            host.SelectionColor = use;
        }

        /// <summary>Paints the object; the stand-in keeps the colour the same way for both values of the flag.</summary>
        public void SetColor(OBJECT_ID id, ColorRGB color, bool flag)
        {
            var o = host.Find(id);
            if (o != null)
                o.Color = color;
        }

        public void SetDefaultColor(OBJECT_ID id)
        {
            var o = host.Find(id);
            if (o != null)
                o.Color = null;
        }

        public void SetVisible(OBJECT_ID id, VisibleType visible)
        {
            var o = host.Find(id);
            if (o != null)
                o.Visible = visible == VisibleType.vis_visible;
        }

        public void SetVisibleMany(OBJECT_ID[] ids, VisibleType visible)
        {
            foreach (var id in ids)
                SetVisible(id, visible);
        }

        /// <summary>Asks the viewer to redraw, which here refreshes the start program's object list.</summary>
        public void Invalidate()
        {
            host.Invalidate();
        }

        // ---- texts ----

        public string GetLanguage()
        {
            return host.Language;
        }

        /// <summary>Reads a text file of key=value lines; later keys replace earlier ones.</summary>
        public void LoadTexts(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    host.Texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
            }
        }

        public string GetText(string key)
        {
            return host.Texts.TryGetValue(key, out string text) ? text : "";
        }

        // ---- buttons, groups and callbacks ----

        public int CreateGroup(int parent, string name)
        {
            return host.AddGroup(name);
        }

        public void ShowGroup(int group, bool visible)
        {
            host.Groups[group].Visible = visible;
        }

        public int CreateButton(int group, Api.callback_fun callback)
        {
            return host.AddButton(group, callback, false);
        }

        public int CreateDropdownButton(int group, Api.callback_fun callback)
        {
            return host.AddButton(group, callback, true);
        }

        /// <summary>Puts a button into a dropdown button's list.</summary>
        public void AddButton(int dropdown, int button)
        {
            host.Buttons[dropdown].Children.Add(host.Buttons[button]);
        }

        /// <summary>Puts a button into the right-click menu that is being opened.</summary>
        public void AddContextButton(int button)
        {
            host.ContextButtons.Add(host.Buttons[button]);
        }

        public void SetButtonText(int button, string text, string tooltip)
        {
            host.Buttons[button].Text = text;
            host.Buttons[button].Tooltip = tooltip;
        }

        public void SetButtonImage(int button, string path)
        {
            host.Buttons[button].Image = Image.FromFile(path);
        }

        /// <summary>The stand-in shows one image per button, so the small one is used only when no large one is set.</summary>
        public void SetButtonSmallImage(int button, string path)
        {
            if (host.Buttons[button].Image == null)
                host.Buttons[button].Image = Image.FromFile(path);
        }

        public void OnModelLoad(Api.callback_fun callback)
        {
            host.ModelLoadCallbacks.Add(callback);
        }

        public void OnContextMenu(Api.callback_fun callback)
        {
            host.ContextMenuCallbacks.Add(callback);
        }
    }
}
