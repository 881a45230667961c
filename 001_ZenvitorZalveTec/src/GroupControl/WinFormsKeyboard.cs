/*
 * Forwards keyboard input from a VideoRenderPanel to a ControlDevice. Attach returns a Hook that
 * subscribes to four panel events. Each handler reads the device through the callback when the
 * event fires and drops the input if there is no connected device. Otherwise it sends the input to
 * that device and then asks GroupMirrorMgr to repeat it to slave devices. Disposing the returned
 * handle unsubscribes everything, so dispose it when the panel or session ends.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zenvitor.ZalveTec.GroupControl
{
    /// <summary>
    /// 渲染面板的键盘输入 → 设备：功能键走 INJECT_KEYCODE，输入的文字与输入法上屏文字走
    /// AdbHelper.SendCommittedText，Ctrl+V 把电脑剪贴板设到手机并粘贴。群控同步时同样转发给从机。
    /// 设备在每次事件时经 getDevice 读取，断开后为 null 即不再下发。
    /// </summary>
    internal static class WinFormsKeyboard
    {
        /// <summary>
        /// These are Android KeyEvent meta-state flags, which ToMetaState ORs together to match the
        /// held modifiers.
        /// </summary>
        private const int MetaShiftOn = 0x1;
        private const int MetaAltOn = 0x2;
        private const int MetaCtrlOn = 0x1000;

        /// <summary>不产生字符的按键对应的 Android 键码；字母与数字只在按住 Ctrl / Alt 时作为键码发送。</summary>
        private static readonly Dictionary<Keys, int> KeyMap = new Dictionary<Keys, int>
        {
            { Keys.Enter, 66 }, { Keys.Back, 67 }, { Keys.Delete, 112 }, { Keys.Tab, 61 }, { Keys.Escape, 111 },
            { Keys.Up, 19 }, { Keys.Down, 20 }, { Keys.Left, 21 }, { Keys.Right, 22 },
            { Keys.Home, 122 }, { Keys.End, 123 }, { Keys.PageUp, 92 }, { Keys.PageDown, 93 }, { Keys.Insert, 124 },
            { Keys.F1, 131 }, { Keys.F2, 132 }, { Keys.F3, 133 }, { Keys.F4, 134 }, { Keys.F5, 135 }, { Keys.F6, 136 },
            { Keys.F7, 137 }, { Keys.F8, 138 }, { Keys.F9, 139 }, { Keys.F10, 140 }, { Keys.F11, 141 }, { Keys.F12, 142 },
        };

        public static IDisposable Attach(VideoRenderPanel panel, Func<ControlDevice> getDevice)
        {
            return new Hook(panel, getDevice);
        }

        /// <summary>
        /// Returns 0 for keys with no mapping, and SendKey treats 0 as "do not send". Examples:
        /// Ctrl+C gives 29 + 2 = 31 and Alt+5 gives 7 + 5 = 12. A plain letter returns 0 because it
        /// reaches the device as committed text instead.
        /// </summary>
        private static int ToAndroidKeycode(KeyEventArgs e)
        {
            if (KeyMap.TryGetValue(e.KeyCode, out var code)) return code;
            if (e.Control || e.Alt)
            {
                if (e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z) return 29 + (e.KeyCode - Keys.A);
                if (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) return 7 + (e.KeyCode - Keys.D0);
            }
            return 0;
        }

        private static int ToMetaState(KeyEventArgs e)
        {
            int meta = 0;
            if (e.Shift) meta |= MetaShiftOn;
            if (e.Alt) meta |= MetaAltOn;
            if (e.Control) meta |= MetaCtrlOn;
            return meta;
        }

        private sealed class Hook : IDisposable
        {
            private readonly VideoRenderPanel _panel;
            private readonly Func<ControlDevice> _getDevice;
            private bool _disposed;

            public Hook(VideoRenderPanel panel, Func<ControlDevice> getDevice)
            {
                _panel = panel;
                _getDevice = getDevice;
                panel.KeyDown += OnKeyDown;
                panel.KeyUp += OnKeyUp;
                panel.TextCommitted += OnTextCommitted;
                panel.CommandKeyPressed += OnCommandKey;
            }

            private ControlDevice Device
            {
                get
                {
                    var dev = _getDevice();
                    // A device that exists but is disconnected is treated the same as none, so
                    // every handler stops there.
                    return dev != null && dev.IsConnected ? dev : null;
                }
            }

            private void OnKeyDown(object sender, KeyEventArgs e) => SendKey(e, AndroidKeyEventAction.Down);

            private void OnKeyUp(object sender, KeyEventArgs e) => SendKey(e, AndroidKeyEventAction.Up);

            private void SendKey(KeyEventArgs e, AndroidKeyEventAction action)
            {
                var dev = Device;
                int code = ToAndroidKeycode(e);
                // An unmapped or unsent key keeps e.Handled false, so it continues through normal
                // WinForms processing.
                if (dev == null || code == 0) return;
                int meta = ToMetaState(e);
                dev.SendKeycode(action, code, 0, meta);
                GroupMirrorMgr.Instance.BroadcastKeycodeToSlavesIfSync(dev, action, code, 0, meta);
                // Handled is set only after sending, which marks the key as consumed by the
                // device.
                e.Handled = true;
            }

            private void OnTextCommitted(string text)
            {
                var dev = Device;
                if (dev == null || string.IsNullOrEmpty(text)) return;
                AdbHelper.SendCommittedText(dev, text);
                GroupMirrorMgr.Instance.BroadcastCommittedTextToSlavesIfSync(dev, text);
            }

            private bool OnCommandKey(Keys keyData)
            {
                // Only Ctrl+V is intercepted; returning false leaves every other command key to
                // default processing.
                if (keyData != (Keys.Control | Keys.V)) return false;
                var dev = Device;
                if (dev == null) return false;
                string text = null;
                // Any exception from reading the clipboard is swallowed and treated like an empty
                // clipboard.
                try { text = Clipboard.GetText(); } catch { }
                // Returns true even with nothing to paste, so Ctrl+V is still consumed and not
                // passed on.
                if (string.IsNullOrEmpty(text)) return true;
                dev.SetClipboard(text, true);
                GroupMirrorMgr.Instance.BroadcastClipboardToSlavesIfSync(dev, text, true);
                return true;
            }

            public void Dispose()
            {
                // The _disposed flag makes repeated Dispose calls do nothing.
                if (_disposed) return;
                _disposed = true;
                _panel.KeyDown -= OnKeyDown;
                _panel.KeyUp -= OnKeyUp;
                _panel.TextCommitted -= OnTextCommitted;
                _panel.CommandKeyPressed -= OnCommandKey;
            }
        }
    }
}
