/*
 * Wraps the user32 call FlashWindowEx and fills its settings struct for one window handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Evritra.SystemUpdatePatch.Util
{
    /// <summary>
    /// Flashes the taskbar button of a minimized window until the user restores it.
    /// </summary>
    class FlashWindow
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        internal static bool FlashWindowMinimized(IntPtr hWnd)
        {
            FLASHWINFO info = new FLASHWINFO();
            // The call needs the struct's own size in cbSize.
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.hwnd = hWnd;
            // Flashes both the caption and the taskbar button, and keeps going until the window
            // comes to the foreground. uCount at its maximum and a timeout of 0, the default
            // cursor blink rate, leave that stop condition in charge.
            info.dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG;
            info.uCount = uint.MaxValue;
            info.dwTimeout = 0;
            return FlashWindowEx(ref info);
        }
    }
}
