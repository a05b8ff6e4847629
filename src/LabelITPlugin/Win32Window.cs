/*
 * Wraps a raw window handle in IWin32Window so the handle can be passed as the owner of WinForms
 * dialogs.
 */
using System;
using System.Windows.Forms;

namespace LabelITPlugin
{
    /// <summary>
    /// Wrapper for Win32 window handle to use with WinForms dialogs.
    /// </summary>
    public class Win32Window : IWin32Window
    {
        private IntPtr _hwnd;

        public Win32Window(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
