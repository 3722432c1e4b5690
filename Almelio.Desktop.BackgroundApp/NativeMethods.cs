/*
 * Declares user32 P/Invoke calls for showing, focusing and finding top-level windows.
 */
using System;
using System.Runtime.InteropServices;

namespace Almelio.Desktop.BackgroundApp
{
    internal static class NativeMethods
    {
        /// <summary>
        /// The values are the Win32 SW_ show commands that ShowWindow takes.
        /// </summary>
        internal enum WindowShowStyle : uint
        {
            Hide = 0,
            ShowNormal = 1,
            ShowMinimized = 2,
            ShowMaximized = 3,
            Restore = 9
        }

        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle nCmdShow);

        [DllImport("user32.dll")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// A null class name matches a window of any class, so only the title is compared.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    }
}
