/*
 * Declares user32 entry points and constants for locating a window's client area on screen,
 * reading and changing its extended style, and walking the window Z-order.
 */
using System;
using System.Runtime.InteropServices;

namespace Yukarinette
{
    public static class Win32Api
    {
        /// <summary>
        /// WS_EX_TRANSPARENT is an extended-style bit, read and written through GetWindowLong and
        /// SetWindowLong with the GWL_EXSTYLE index.
        /// </summary>
        public const Int32 WS_EX_TRANSPARENT = 0x20;
        public const Int32 GWL_EXSTYLE = -20;
        /// <summary>
        /// GW_HWNDNEXT asks GetWindow for the window below the given one, so starting from
        /// GetTopWindow walks the Z-order downward.
        /// </summary>
        public const UInt32 GW_HWNDNEXT = 0x02;

        [DllImport("user32.dll")]
        public static extern int GetClientRect(IntPtr hwnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool ClientToScreen(IntPtr hwnd, out POINT lpPoint);

        [DllImport("user32.dll")]
        public static extern Int32 GetWindowLong(IntPtr hwnd, Int32 index);

        [DllImport("user32.dll")]
        public static extern Int32 SetWindowLong(IntPtr hwnd, Int32 nIndex, Int32 dwLong);

        [DllImport("user32.dll")]
        public static extern IntPtr GetTopWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, UInt32 uOmd);

        /// <summary>
        /// Binds SetForegroundWindow under the name ActiveWindow.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool ActiveWindow(IntPtr hWnd);

        //Win32 RECT
        public struct RECT
        {
            public Int32 Left;
            public Int32 Top;
            public Int32 Right;
            public Int32 Bottom;
        }

        public struct POINT
        {
            public Int32 X;
            public Int32 Y;

        }
    }
}
