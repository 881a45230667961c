using System.Collections.Generic;
using System.Linq;
using Zenvitor.ZalveTec.Views.PhoneWindows;

namespace Zenvitor.ZalveTec.AppClasses
{
    /// <summary>
    /// The open mirror windows by connection id. Used on the UI thread: by the engine's
    /// callbacks (through the dispatcher), the hotkeys and the windows themselves.
    /// </summary>
    public static class ParentWindowMgr
    {
        public static Dictionary<int, ParentWindow> sessionWinMap = new Dictionary<int, ParentWindow>();

        public static void AddParentWindow(int connectId, ParentWindow window)
        {
            sessionWinMap[connectId] = window;
        }

        /// <summary>
        /// Closes the window of a session that has ended. A window the user closed has already
        /// left the map, so a second call, or one after a user close, does nothing.
        /// </summary>
        public static void CloseWindow(int connectId)
        {
            ParentWindow window;
            if (sessionWinMap.TryGetValue(connectId, out window))
            {
                sessionWinMap.Remove(connectId);
                window.CloseBySession();
            }
        }

        /// <summary>
        /// Called by a closing window.
        /// </summary>
        public static void RemoveWindow(int connectId, ParentWindow window)
        {
            ParentWindow current;
            if (sessionWinMap.TryGetValue(connectId, out current) && current == window)
            {
                sessionWinMap.Remove(connectId);
            }
        }

        public static void ActivateAll()
        {
            foreach (ParentWindow window in sessionWinMap.Values.ToList())
            {
                window.ActivateWindow();
            }
        }

        /// <summary>
        /// The fullscreen hotkey switches the first open window in or out of fullscreen.
        /// </summary>
        public static void FullScreenFirst()
        {
            sessionWinMap.Values.FirstOrDefault()?.ToggleFullScreen();
        }

        public static void TopMostChangedAll()
        {
            foreach (ParentWindow window in sessionWinMap.Values.ToList())
            {
                window.ToggleTopMost();
            }
        }

        public static void ScreenCutAll()
        {
            foreach (ParentWindow window in sessionWinMap.Values.ToList())
            {
                window.ScreenShot();
            }
        }
    }
}
