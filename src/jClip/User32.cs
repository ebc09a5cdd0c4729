/*
 * Declares user32's PostMessage, which queues a window message and returns without waiting.
 */
using System;
using System.Runtime.InteropServices;

namespace jClip
{
    internal static class User32
    {
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
    }
}
