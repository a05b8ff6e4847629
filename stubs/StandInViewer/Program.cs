/*
 * Start program of the viewer stand-in, not the viewer itself: it does the viewer's part of
 * loading the plug-in (info, then OnLoad with the registration flag off), loads a model file and
 * shows the viewer window.
 */
using System;
using System.IO;
using System.Windows.Forms;
using BIMVision;
using LabelITPlugin;

namespace StandInViewer
{
    public static class Program
    {
        /// <summary>Optional argument: the model file; by default the model.txt beside the program.</summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(Start(args.Length > 0 ? args[0] : null));
        }

        /// <summary>
        /// Creates the plug-in, reads its info, loads it unregistered with the window as the
        /// viewer's window, then loads the model, which runs the model-load callbacks.
        /// </summary>
        public static ViewerWindow Start(string modelPath)
        {
            var host = new ViewerHost();
            var plugin = new LabelITPluginMain();
            var info = new PluginInfo();
            plugin.GetPluginInfo(ref info);

            var window = new ViewerWindow(host, plugin, info.name);
            plugin.OnLoad(host.PluginId, false, window.Handle);
            host.LoadModel(modelPath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model.txt"));
            window.BuildToolbar();
            return window;
        }
    }
}
