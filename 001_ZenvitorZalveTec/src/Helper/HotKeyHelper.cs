using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Input;
using log4net;

namespace Zenvitor.ZalveTec.Helper
{
    public enum HotKeyType
    {
        TopMost=0,
        ScreenShot,
        FullScreen,
        SimpleMode
    }

    /// <summary>
    /// Each action follows the order of HotKeyType, so that index maps to the same position here;
    /// None is last and has no matching type.
    /// </summary>
    public enum HotKeyAction
    {
        TopMostAction=0,
        ScreenShotAction,
        FullScreenAction,
        SimpleModeAction,
        None
    }

    /// <summary>
    /// The program's global hotkeys, registered on the main window. Each is registered under the
    /// id (int)HotKeyType, and a WM_HOTKEY message carries that id in wParam.
    /// </summary>
    public static class HotKeyHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(HotKeyHelper));

        public const int WM_HOTKEY = 0x0312;

        private const uint MOD_ALT = 0x0001;
        private const uint MOD_CONTROL = 0x0002;
        private const uint MOD_SHIFT = 0x0004;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// The action of each hotkey id registered so far.
        /// </summary>
        public static IDictionary<int, HotKeyAction> currentHotKeys = new Dictionary<int, HotKeyAction>();

        /// <summary>
        /// The key text registered under each id.
        /// </summary>
        private static readonly Dictionary<int, string> registeredKeys = new Dictionary<int, string>();

        /// <summary>
        /// Registers the four hotkeys stored in AppSettings.
        /// </summary>
        public static void InitHotKey(IntPtr hwnd)
        {
            RegisterHotKeyEx(hwnd, HotKeyType.FullScreen, AppSettings.HotKeyFullScreen);
            RegisterHotKeyEx(hwnd, HotKeyType.ScreenShot, AppSettings.HotKeyScreenShot);
            RegisterHotKeyEx(hwnd, HotKeyType.TopMost, AppSettings.HotKeyTopMost);
            RegisterHotKeyEx(hwnd, HotKeyType.SimpleMode, AppSettings.HotKeySimpleMode);
        }

        /// <summary>
        /// Registers keys ("Ctrl + Shift + Alt + K", a WPF Key name after the modifiers) for
        /// type in place of its current key. An empty text only removes the current key. When
        /// the text cannot be read or the key is taken, the previous key is registered again and
        /// false is returned.
        /// </summary>
        public static bool RegisterHotKeyEx(IntPtr hwnd, HotKeyType type, string keys)
        {
            int id = (int)type;
            string previous;
            registeredKeys.TryGetValue(id, out previous);
            UnRegister(hwnd, id);
            if (string.IsNullOrWhiteSpace(keys))
            {
                return true;
            }
            if (Register(hwnd, id, keys))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(previous))
            {
                Register(hwnd, id, previous);
            }
            return false;
        }

        public static void UnRegisterAllHotKey(IntPtr hwnd)
        {
            foreach (int id in new List<int>(registeredKeys.Keys))
            {
                UnRegister(hwnd, id);
            }
        }

        private static bool Register(IntPtr hwnd, int id, string keys)
        {
            uint modifiers;
            uint vk;
            if (!TryParse(keys, out modifiers, out vk))
            {
                log.WarnFormat("hotkey text not understood: {0}", keys);
                return false;
            }
            if (!RegisterHotKey(hwnd, id, modifiers, vk))
            {
                log.WarnFormat("hotkey {0} not registered, error {1}", keys, Marshal.GetLastWin32Error());
                return false;
            }
            registeredKeys[id] = keys;
            currentHotKeys[id] = (HotKeyAction)id;
            return true;
        }

        private static void UnRegister(IntPtr hwnd, int id)
        {
            if (registeredKeys.Remove(id))
            {
                UnregisterHotKey(hwnd, id);
            }
        }

        /// <summary>
        /// Reads "Ctrl + Alt + K": at least one modifier and one key, the key last.
        /// </summary>
        private static bool TryParse(string keys, out uint modifiers, out uint vk)
        {
            modifiers = 0;
            vk = 0;
            var parts = keys.Split('+');
            for (int i = 0; i < parts.Length; i++)
            {
                var part = parts[i].Trim();
                if (i < parts.Length - 1)
                {
                    switch (part)
                    {
                        case "Ctrl":
                            modifiers |= MOD_CONTROL;
                            break;
                        case "Shift":
                            modifiers |= MOD_SHIFT;
                            break;
                        case "Alt":
                            modifiers |= MOD_ALT;
                            break;
                        default:
                            return false;
                    }
                }
                else
                {
                    Key key;
                    if (!Enum.TryParse(part, out key) || key == Key.None)
                        return false;
                    vk = (uint)KeyInterop.VirtualKeyFromKey(key);
                }
            }
            return modifiers != 0 && vk != 0;
        }
    }
}
