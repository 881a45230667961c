/*
 * Declares the native entry points of a video rendering and audio playback library, and loads that
 * library by full path before any of them is called. The static constructor runs on first use of
 * the class, so LoadLibraryW places the DLL in the process before the first import is resolved by
 * its bare name. Callers create a context with render_create or audio_create, pass the returned
 * pointer to the feed and resize calls, and release it with the matching destroy call.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Zenvitor.ZalveTec.GroupControl
{
    /// <summary>
    /// wxmedialight.dll 的 P/Invoke 声明。
    /// </summary>
    public static class RenderNative
    {
        // 渲染 DLL：wxmedialight.dll
        private const string DLL = "wxmedialight.dll";

        // 优先从 Usb 子目录加载原生库，显式指定完整路径避免 P/Invoke 搜索失败
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibraryW(string lpFileName);

        /// <summary>
        /// The Usb subfolder is tried first and the executable folder only when that file is
        /// absent. If neither file exists nothing is preloaded and the imports use the normal DLL
        /// search. Any exception is swallowed so the type initializer does not throw.
        /// </summary>
        static RenderNative()
        {
            try
            {
                string exeDir = AppDomain.CurrentDomain.BaseDirectory;
                string usbPath = Path.Combine(exeDir, "Usb", DLL);
                // The module handle returned here is not kept or freed; the call only makes the
                // module present in the process.
                if (File.Exists(usbPath)) LoadLibraryW(usbPath);
                else
                {
                    string rootPath = Path.Combine(exeDir, DLL);
                    if (File.Exists(rootPath)) LoadLibraryW(rootPath);
                }
            }
            catch { }
        }

        /// <summary>创建渲染上下文，挂到 hwnd 窗口。返回 ctx 指针。</summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr render_create(IntPtr hwnd);

        /// <summary>注入一帧视频数据并解码渲染。</summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool render_feed_video(IntPtr ctx, byte[] data, int len, ulong ptsFlags);

        /// <summary>窗口大小变化时通知渲染器重布局。</summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void render_resize(IntPtr ctx);

        /// <summary>销毁渲染上下文。</summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void render_destroy(IntPtr ctx);

        /// <summary>创建音频回放上下文。</summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr audio_create();

        /// <summary>喂一帧音频数据。</summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool audio_feed(IntPtr ctx, byte[] data, int len, ulong pts);

        /// <summary>销毁音频上下文。</summary>
        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void audio_destroy(IntPtr ctx);
    }
}
