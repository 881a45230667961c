/*
 * Reads the primary screen's DPI once, in the static constructor, through a GDI+ Graphics for the
 * desktop, and exposes it as a ratio to 96. If that read throws, both factors stay at 1.
 */
using System;
using System.Drawing;

namespace Zenvitor.ZalveTec
{
    /// <summary>
    /// The screen's scale: device pixels per WPF unit (1.0 at 96 dpi).
    /// </summary>
    public static class DpiHelper
    {
        public static double DpiScaleFactorX { get; private set; }

        public static double DpiScaleFactorY { get; private set; }

        static DpiHelper()
        {
            DpiScaleFactorX = 1;
            DpiScaleFactorY = 1;
            try
            {
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    // At 144 dpi the factor is 144 / 96 = 1.5.
                    DpiScaleFactorX = graphics.DpiX / 96.0;
                    DpiScaleFactorY = graphics.DpiY / 96.0;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
