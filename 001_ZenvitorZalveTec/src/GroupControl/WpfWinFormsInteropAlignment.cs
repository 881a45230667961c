/*
 * Rounds WPF sizes so that a hosted WinForms surface covers a whole number of device pixels.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Zenvitor.ZalveTec.GroupControl
{
    /// <summary>
    /// WPF 与 WinForms 宿主对齐：把 DIP 尺寸取整到整设备像素，避免原生画面边缘模糊或出现黑边。
    /// </summary>
    internal static class WpfWinFormsInteropAlignment
    {
        public static void SnapSizeDipsToDevicePixels(Visual reference, ref double widthDip, ref double heightDip)
        {
            var src = reference != null ? PresentationSource.FromVisual(reference) : null;
            double sx = src?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
            double sy = src?.CompositionTarget?.TransformToDevice.M22 ?? 1.0;
            if (sx <= 0) sx = 1.0;
            if (sy <= 0) sy = 1.0;
            // Example: at 150% scaling sx is 1.5, so 101 DIP becomes 151.5 px, which rounds to 152
            // px and gives about 101.333 DIP. Without a presentation source the factor is 1, so
            // sizes round to whole DIPs.
            widthDip = Math.Round(widthDip * sx) / sx;
            heightDip = Math.Round(heightDip * sy) / sy;
        }
    }
}
