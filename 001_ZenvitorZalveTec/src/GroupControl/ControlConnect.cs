/*
 * Creates a native render context for a device's video panel and, when the device's settings
 * enable audio, a native audio context, then stores both on the device. If render creation returns
 * zero, any audio context already made is destroyed. TryBindSurface then returns a failed Result
 * with no device, leaving the device's context properties unassigned.
 */
using System;

namespace Zenvitor.ZalveTec.GroupControl
{
    /// <summary>
    /// 把原生渲染 / 音频上下文绑定到设备；渲染创建失败时释放已创建的句柄。
    /// </summary>
    internal static class ControlConnect
    {
        /// <summary>
        /// Outcome of TryBindSurface. Its constructor is private, so instances come only from
        /// Failed or Ok.
        /// </summary>
        internal sealed class Result
        {
            public bool Success { get; private set; }
            public ControlDevice? Device { get; private set; }
            public IntPtr RenderContext { get; private set; }
            public IntPtr AudioContext { get; private set; }

            private Result() { }

            public static Result Failed() => new() { Success = false };
            public static Result Ok(ControlDevice device, IntPtr renderCtx, IntPtr audioCtx) =>
                new() { Success = true, Device = device, RenderContext = renderCtx, AudioContext = audioCtx };
        }

        public static Result TryBindSurface(ControlDevice device, VideoRenderPanel renderPanel, Func<IntPtr> getRenderHwnd, string logTag)
        {
            if (device == null) return Result.Failed();

            // 强制 HandleCreated
            if (!renderPanel.IsHandleCreated) renderPanel.CreateControl();

            // The window handle is fetched only after the panel's control has been created.
            IntPtr renderCtx = RenderNative.render_create(getRenderHwnd());
            // The panel receives the context even when it is zero.
            renderPanel.RenderCtx = renderCtx;

            // 音频：无设置时使用默认 ScrcpySettings
            var settings = device.Settings ?? new ScrcpySettings();
            // Zero here means no audio context was requested.
            IntPtr audioCtx = settings.AudioEnabled ? RenderNative.audio_create() : IntPtr.Zero;

            if (renderCtx == IntPtr.Zero)
            {
                // Only an audio context can exist at this point, so zero is passed for the render
                // context.
                TryDestroyNative(IntPtr.Zero, audioCtx);
                return Result.Failed();
            }

            // 挂回 device
            device.RenderContext = renderCtx;
            device.AudioContext = audioCtx;

            return Result.Ok(device, renderCtx, audioCtx);
        }

        private static void TryDestroyNative(IntPtr renderCtx, IntPtr audioCtx)
        {
            // Each destroy call has its own try block, so a failure in one still lets the other
            // run; errors are swallowed.
            try { if (renderCtx != IntPtr.Zero) RenderNative.render_destroy(renderCtx); } catch { }
            try { if (audioCtx != IntPtr.Zero) RenderNative.audio_destroy(audioCtx); } catch { }
        }
    }

}
