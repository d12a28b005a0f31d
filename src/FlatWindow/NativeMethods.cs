/*
 * user32 imports for working with a window's system menu: fetch its handle, enable or disable
 * items, show it as a popup at a point, and post a message to the window.
 */
using System;
using System.Runtime.InteropServices;

namespace EmbeddedUI.FlatWindow
{
    internal static class NativeMethods
    {
        /// <summary>
        /// With SetLastError set, Marshal.GetLastWin32Error can report why a zero handle came back.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);


        [DllImport("user32.dll")]
        internal static extern int TrackPopupMenuEx(IntPtr hmenu, uint fuFlags,
   int x, int y, IntPtr hwnd, IntPtr lptpm);

        [DllImport("user32.dll")]
        internal static extern IntPtr PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);


        [DllImport("user32.dll")]
        internal static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
    }
}
