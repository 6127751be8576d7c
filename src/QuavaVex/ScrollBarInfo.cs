using System;
using System.Runtime.InteropServices;

namespace QuavaVex
{
    internal static class ScrollBarInfo
    {
        /// <summary>
        /// Shows or hides a window's scrollbar; bar 0 is the horizontal one.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern bool ShowScrollBar(IntPtr hWnd, int wBar, bool bShow);
    }
}
