/*
 * Mirrors the first USB-attached device that adb reports and tracks the one mirror window
 * currently shown. ConnectFirstUsbAsync checks the server files, lists devices off the UI thread,
 * configures a ControlDevice and connects it. The window is created on the dispatcher only when
 * the first video frame arrives. The static _activeWindow is shared by the window's event
 * handlers, ForceStopByTrialTimeout and CleanupOnAppExit, each of which reads it and clears it.
 * ProjectionStarted fires when a window appears while none was active, and ProjectionStopped fires
 * when a window closes or is shut down by force.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Zenvitor.ZalveTec.Localization;

namespace Zenvitor.ZalveTec.GroupControl
{
    /// <summary>
    /// 单设备 USB 快捷投屏：AdbHelper 取第一个 USB 设备
    /// → ControlDevice.ConnectAsync → 首帧到达后 ControlWindow.Show。
    /// </summary>
    internal static class SingleUsbMirrorLauncher
    {
        /// <summary>
        /// Every connection takes a fresh port by atomic increment, so the first call gets 28001
        /// and the next gets 28002.
        /// </summary>
        private static int _nextPort = 28000;
        /// <summary>
        /// The mirror window currently shown; null when there is none.
        /// </summary>
        private static ControlWindow _activeWindow;

        public static event Action ProjectionStarted;
        public static event Action ProjectionStopped;

        private static int AllocPort() => System.Threading.Interlocked.Increment(ref _nextPort);

        public static async Task ConnectFirstUsbAsync()
        {
            // The server file must resolve before any device is touched; otherwise a warning is
            // shown and nothing starts.
            if (!ControlDevice.TryResolveServerInfo(out string serverPath, out string serverVersion))
            {
                MessageBoxEx.Show(Controls.MessageBoxDiaolog.EnumMessageIcon.Warning, LangEx.Get("groupControlMissingServer"), null, LangEx.Get("ConfirmButton"));
                return;
            }

            // The adb query runs on the thread pool so the UI stays responsive. Only the first
            // device flagged IsUsb is used, and any others are ignored.
            var devices = await Task.Run(() => AdbHelper.GetAdbDevices());
            var usb = devices.FirstOrDefault(e => e.IsUsb);
            if (usb == null)
            {
                MessageBoxEx.Show(Controls.MessageBoxDiaolog.EnumMessageIcon.Warning, LangEx.Get("usbControlNoUsbDevice"), null, LangEx.Get("ConfirmButton"));
                return;
            }

            var settings = new ScrcpySettings
            {
                MaxSize = 0,
                MaxFps = 0,
                VideoBitRate = 0,
                AudioEnabled = true,
            };
            var dev = new ControlDevice(usb.Serial);
            dev.Settings = settings;
            int port = AllocPort();
            // This flag is captured by the handler below, so only the first FirstFrameReceived
            // builds a window and later calls return at once.
            bool surfaceOpened = false;
            dev.FirstFrameReceived += (ushort fw, ushort fh) =>
            {
                if (surfaceOpened) return;
                surfaceOpened = true;
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var win = new ControlWindow(usb.Serial);
                    // If the window rejects the device, both are torn down and no event is raised.
                    if (!win.AttachConnectedDevice(dev))
                    {
                        try { dev.Dispose(); } catch { }
                        try { win.Close(); } catch { }
                        return;
                    }

                    // This is read before _activeWindow is replaced, so ProjectionStarted fires
                    // only when no window was active.
                    bool isFirstSurface = _activeWindow == null;
                    _activeWindow = win;
                    win.DeviceDisconnected += (cw) =>
                    {
                        // The disconnect callback is posted to the dispatcher. A window that is no
                        // longer the active one is left open here.
                        Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (!ReferenceEquals(cw, _activeWindow)) return; // 已非当前窗口的断线回调忽略
                            try { cw.Close(); } catch { }
                        }));
                    };
                    win.Closed += (s, __) =>
                    {
                        // The field is cleared only if it still holds this window, so an older
                        // window that closes late does not wipe a newer one.
                        if (ReferenceEquals(s, _activeWindow)) _activeWindow = null;
                        try { ProjectionStopped?.Invoke(); } catch { }
                    };
                    win.Show();
                    if (isFirstSurface)
                    {
                        try { ProjectionStarted?.Invoke(); } catch { }
                    }
                }));
            };

            // A failed connect disposes the device, and no message is shown to the user.
            if (!await dev.ConnectAsync(serverPath, port, serverVersion))
            {
                try { dev.Dispose(); } catch { }
            }
        }

        /// <summary>
        /// 试用期到期：主动断线 + 关闭 ControlWindow + 触发 ProjectionStopped。
        /// </summary>
        public static void ForceStopByTrialTimeout()
        {
            // The work is posted asynchronously, so this can be called from any thread and returns
            // before the window is closed.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                var win = _activeWindow;
                if (win == null) return;
                try { win.Disconnect(); } catch { }
                try { win.Close(); } catch { }
                _activeWindow = null;
                try { ProjectionStopped?.Invoke(); } catch { }
            }));
        }

        /// <summary>程序退出时调用：断线 + 关闭 ControlWindow + ProjectionStopped 事件。</summary>
        public static void CleanupOnAppExit()
        {
            void Do()
            {
                var win = _activeWindow;
                if (win == null) return;
                try { win.Disconnect(); } catch { }
                try { win.Close(); } catch { }
                _activeWindow = null;
                try { ProjectionStopped?.Invoke(); } catch { }
            }

            var dispatcher = Application.Current?.Dispatcher;
            // When the caller is off the UI thread, Do runs there through a blocking Invoke. When
            // there is no dispatcher, or the caller is already on the UI thread, Do runs inline.
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                // 阻塞式 Invoke 而非 BeginInvoke：确保退出前清理已完成
                dispatcher.Invoke(new Action(Do));
            }
            else
            {
                Do();
            }
        }
    }
}
