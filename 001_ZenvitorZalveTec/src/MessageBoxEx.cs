using Zenvitor.ZalveTec.Controls;
using Zenvitor.ZalveTec.Localization;
using System.Windows;

namespace Zenvitor.ZalveTec
{
    /// <summary>
    /// Messages and the close confirmation, shown as a MessageBoxDiaolog over the main window.
    /// Callable from any thread; the caller waits for the answer.
    /// </summary>
    public static class MessageBoxEx
    {
        /// <summary>
        /// The main window is brought forward first, since it may sit minimized in the tray or
        /// behind the window that asks. A null button text leaves that button out.
        /// </summary>
        public static DialogResultLocal Show(MessageBoxDiaolog.EnumMessageIcon icon, string message, string leftButtonText, string rightButtonText)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                var main = global::ZalveTec.MainWindow.Instance;
                if (main.WindowState == WindowState.Minimized)
                {
                    main.ShowInTaskbar = true;
                    main.WindowState = WindowState.Normal;
                }
                main.Activate();
                return MessageBoxDiaolog.ShowDialog(icon, message, leftButtonText, rightButtonText);
            });
        }

        /// <summary>
        /// Asks how to close: the left button minimizes to the tray, the right one exits. Either
        /// choice is stored in AppSettings.IsMinToTray and answers true; the close button answers
        /// null, which keeps the window open.
        /// </summary>
        public static bool? ShowConfirm()
        {
            switch (Show(MessageBoxDiaolog.EnumMessageIcon.Warning, LangEx.Get("CloseConfirmTip"), LangEx.Get("Minimize"), LangEx.Get("Exit")))
            {
                case DialogResultLocal.Cancel:
                    AppSettings.IsMinToTray = true;
                    return true;
                case DialogResultLocal.OK:
                    AppSettings.IsMinToTray = false;
                    return true;
                default:
                    return null;
            }
        }
    }
}
