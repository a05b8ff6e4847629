/*
 * Stand-in for the viewer's plug-in API (namespace BIMVision), not the viewer's own code: the base
 * class the viewer loads a plug-in through, the descriptor it reads, and the small value types the
 * plug-in passes to ApiWrapper. It is compiled into the plug-in in place of the viewer's API
 * sources, with only the members the plug-in uses.
 */
using System;

namespace BIMVision
{
    /// <summary>
    /// Base class of a plug-in; the viewer calls GetPluginInfo and GetPluginKey, then OnLoad, and
    /// OnUnload when the plug-in is dropped.
    /// </summary>
    public abstract class Plugin
    {
        public abstract void GetPluginInfo(ref PluginInfo info);

        public abstract byte[] GetPluginKey();

        public abstract void OnLoad(PLUGIN_ID pid, bool registered, IntPtr viewerHwnd);

        /// <summary>Called by the viewer when the plug-in has used up its calls.</summary>
        public abstract void OnCallLimit();

        public abstract void OnUnload();
    }

    /// <summary>
    /// Descriptor that GetPluginInfo fills for the viewer.
    /// </summary>
    public struct PluginInfo
    {
        public string name;
        public string producer;
        public string www;
        public string email;
        public string description;
        public string help_directory;
        public string update_url;
    }

    /// <summary>
    /// Identifies a loaded plug-in to the viewer; here it names the stand-in viewer that loaded it.
    /// </summary>
    public struct PLUGIN_ID
    {
        internal ViewerHost host;
    }

    public static class Api
    {
        /// <summary>Callback the viewer runs for buttons and events.</summary>
        public delegate void callback_fun();
    }

    /// <summary>
    /// Colour with channels from 0 to 255.
    /// </summary>
    public struct ColorRGB
    {
        public byte r;
        public byte g;
        public byte b;
    }

    public enum VisibleType
    {
        vis_visible,
        vis_invisible
    }

    public enum ValueType
    {
        vt_double,
        vt_string
    }

    public enum SelectType
    {
        select_without_openings
    }
}
