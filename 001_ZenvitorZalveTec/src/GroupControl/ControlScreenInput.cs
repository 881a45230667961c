/*
 * Maps a pointer position in window client coordinates to a pixel of the video frame. First the
 * point is scaled from window units to drawable pixels. Next the letterboxed rectangle that the
 * frame occupies inside the drawable is computed. Finally the point is made relative to that
 * rectangle and scaled to frame size. WindowClientToFrame runs these three pure static steps in
 * that order.
 */
namespace Zenvitor.ZalveTec.GroupControl
{
    using System;

    /// <summary>
    /// 窗口客户区坐标 -> 视频帧 (frame) 像素坐标的换算。
    /// 等比渲染下视频两侧或上下可能留有条带，因此须扣除内容矩形偏移。
    /// 全部为 static，便于单独做数学单测。
    /// </summary>
    public static class ControlScreenInput
    {
        /// <summary>
        /// drawable 与内容宽高比一致时视为最佳尺寸，直接全帧。
        /// </summary>
        public static bool IsOptimalSize(int drawableW, int drawableH, int contentW, int contentH)
        {
            if (contentW == 0 || contentH == 0)
            {
                return true;
            }

            // Integer division gives some tolerance: a 1920x1080 drawable matches 1280x720 content
            // because 1920*720/1280 is 1080.
            return drawableH == (drawableW * contentH) / contentW
                   || drawableW == (drawableH * contentW) / contentH;
        }

        /// <summary>
        /// 等比策略下的视频内容矩形，单位均为 drawable 像素。
        /// 视频比窗口窄 → 左右条带；视频比窗口宽 → 上下条带。
        /// </summary>
        public static void UpdateContentRect(int drawableW, int drawableH,
                                             int contentW, int contentH,
                                             out int rx, out int ry,
                                             out int rw, out int rh)
        {
            // Invalid sizes fall back to the whole drawable, with negative drawable sizes clamped
            // to 0.
            if (contentW <= 0 || contentH <= 0 || drawableW <= 0 || drawableH <= 0)
            {
                rx = ry = 0;
                rw = Math.Max(0, drawableW);
                rh = Math.Max(0, drawableH);
                return;
            }

            if (IsOptimalSize(drawableW, drawableH, contentW, contentH))
            {
                rx = 0;
                ry = 0;
                rw = drawableW;
                rh = drawableH;
                return;
            }

            // Aspect ratios are compared by cross-multiplying in long so large sizes cannot
            // overflow. True means the content is relatively wider, so it fills the width and
            // leaves bars above and below.
            if ((long)contentW * drawableH > (long)contentH * drawableW)
            {
                rx = 0;
                rw = drawableW;
                rh = (int)((long)drawableW * contentH / contentW);
                ry = (drawableH - rh) / 2;
            }
            else
            {
                ry = 0;
                rh = drawableH;
                // Example: a 1000x1000 drawable with 1080x1920 content gives rw = 1000*1080/1920 =
                // 562 and rx = (1000-562)/2 = 219.
                rw = (int)((long)drawableH * contentW / contentH);
                rx = (drawableW - rw) / 2;
            }
        }

        /// <summary>
        /// 将窗口客户区坐标换算为 drawable 像素；高 DPI 下两者比例不再是 1:1。
        /// </summary>
        public static void HiDpiScaleWindowToDrawable(int windowW, int windowH,
                                                      int drawableW, int drawableH,
                                                      ref int x, ref int y)
        {
            // An unknown window size leaves x and y unchanged.
            if (windowW <= 0 || windowH <= 0)
            {
                return;
            }

            // Example: with a window 500 wide and a drawable 1000 wide, x = 250 becomes 500.
            x = (int)((long)x * drawableW / windowW);
            y = (int)((long)y * drawableH / windowH);
        }

        /// <summary>
        /// drawable 坐标（已高 DPI 修正）→ 视频帧坐标，结果限制在帧范围内；尺寸无效时返回 false。
        /// </summary>
        public static bool ConvertDrawableToFrame(int drawX, int drawY,
                                                  int contentW, int contentH,
                                                  int rectX, int rectY, int rectW, int rectH,
                                                  out int frameX, out int frameY)
        {
            if (rectW <= 0 || rectH <= 0 || contentW <= 0 || contentH <= 0)
            {
                frameX = frameY = 0;
                return false;
            }

            // Continuing the example, drawX 500 gives (500-219)*1080/562 = 540. Points inside the
            // bars produce values outside the frame, which are clamped to the nearest edge: 0 or
            // size minus 1.
            long nx = (long)(drawX - rectX) * contentW / rectW;
            long ny = (long)(drawY - rectY) * contentH / rectH;
            frameX = (int)Math.Max(0, Math.Min(contentW - 1, nx));
            frameY = (int)Math.Max(0, Math.Min(contentH - 1, ny));
            return true;
        }

        /// <summary>
        /// 组合：高 DPI → 内容矩形 → 帧像素。
        /// </summary>
        public static bool WindowClientToFrame(int winX, int winY,
                                                int windowClientW, int windowClientH,
                                                int drawableW, int drawableH,
                                                int frameW, int frameH,
                                                out int frameX, out int frameY)
        {
            int sx = winX;
            int sy = winY;
            // Scaling has to come first, because the content rectangle is measured in drawable
            // pixels.
            HiDpiScaleWindowToDrawable(windowClientW, windowClientH, drawableW, drawableH, ref sx, ref sy);
            int rx, ry, rw, rh;
            UpdateContentRect(drawableW, drawableH, frameW, frameH, out rx, out ry, out rw, out rh);
            return ConvertDrawableToFrame(sx, sy, frameW, frameH, rx, ry, rw, rh, out frameX, out frameY);
        }
    }
}
