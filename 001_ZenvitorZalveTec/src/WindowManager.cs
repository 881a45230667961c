/*
 * Maps string keys to window types and opens a new instance of the registered type as a modal
 * dialog, with the given view model as DataContext and an optional owner. The other helpers scan
 * the application's open windows and use IsModal to act on those shown as dialogs. An unknown key
 * makes ShowDialog return without showing anything.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;

namespace Zenvitor.ZalveTec
{
    public static class WindowManager
    { 
        private static Hashtable registerWindow = new Hashtable();

        /// <summary>
        /// 注册
        /// </summary>
        public static void Register<T>(string key) 
        { 
            // The first registration for a key wins; later ones with the same key are ignored
            // until Remove clears it.
            if (!registerWindow.ContainsKey(key))
            { 
                registerWindow.Add(key, typeof(T));
            } 
        }

        public static void Register(string key, Type T)
        {
            if (!registerWindow.ContainsKey(key)) 
            { 
                registerWindow.Add(key, T); 
            } 
        }

        public static void Remove(string key) 
        { 
            if (registerWindow.ContainsKey(key)) 
            { 
                registerWindow.Remove(key); 
            } 
        }

        /// <summary>
        /// 根据注册名弹出对话框
        /// </summary>
        public static void ShowDialog(string key, object vm)
        {
            if (!registerWindow.ContainsKey(key))
                return;

            // The registered type needs a parameterless constructor and must derive from Window,
            // or the creation or the cast throws. ShowDialog then blocks until the dialog closes.
            var window = (Window)Activator.CreateInstance((Type)registerWindow[key]);
            window.DataContext = vm;
            window.ShowDialog();
        }

        /// <summary>
        /// 根据注册名弹出对话框
        /// </summary>
        public static void ShowDialog(string key, object vm, Window window)
        {
            if (!registerWindow.ContainsKey(key))
                return;

            var win = (Window)Activator.CreateInstance((Type)registerWindow[key]);
            win.DataContext = vm;
            win.Owner = window;
            win.ShowDialog();
        }

        /// <summary>
        /// 关闭所有子窗体
        /// </summary>
        public static void CloseAllChildWindow(IntPtr hwnd)
        {
            foreach (Window w in Application.Current.Windows)
                if (new WindowInteropHelper(w).Owner == hwnd && IsModal(w))
                    w?.Close();
        }

        /// <summary>
        /// 激活全部子窗口
        /// </summary>
        public static void ActivateAllChildWindow(IntPtr hwnd)
        {
            // Unlike the other two scans, this one tests each window's own handle, so it activates
            // every modal window except the one whose handle is hwnd.
            foreach (Window w in Application.Current.Windows)
                if (new WindowInteropHelper(w).Handle != hwnd && IsModal(w))
                    w?.Activate();
        }

        /// <summary>
        /// 搜索存在的弹窗
        /// </summary>
        public static Window FindDialogWindow(IntPtr hwnd)
        {
            foreach (Window w in Application.Current.Windows)
                if (new WindowInteropHelper(w).Owner == hwnd && IsModal(w))
                    return w;
            return null;
        }

        /// <summary>
        /// 判断窗口是否是模态
        /// </summary>
        private static bool IsModal(Window window)
        {
            // Reads WPF's private _showingAsDialog field by reflection; if that field cannot be
            // found, every window counts as not modal.
            FieldInfo fieldInfo = typeof(Window).GetField("_showingAsDialog", BindingFlags.NonPublic | BindingFlags.Instance);
            return fieldInfo != null && (bool)fieldInfo.GetValue(window);
        }
    }
}
