using System;
using System.Runtime.InteropServices;

namespace Zenvitor.ZalveTec
{
    /// <summary>
    /// Windows calls used on windows of this and other programs.
    /// </summary>
    public static class WINAPI
    {
        /// <summary>
        /// Moves a window in the z-order (hWndInsertAfter: 0 top, -1 topmost, -2 not topmost),
        /// and, unless uFlags says otherwise (1 no size, 2 no move), its place and size.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);
    }
}
