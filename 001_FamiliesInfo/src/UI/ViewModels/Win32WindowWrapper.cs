/*
 * Adapts a raw window handle to the WinForms IWin32Window interface, so the handle can be passed
 * where an owner window is expected.
 */
using System;
using System.Windows.Interop;

namespace FamiliesInfo.UI.ViewModels
{
    internal class Win32WindowWrapper : System.Windows.Forms.IWin32Window
    {
        public IntPtr Handle { get; }

        public Win32WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }
    }
}
