using System.Windows.Forms;

namespace Zenvitor.ZalveTec
{
    /// <summary>
    /// Where the taskbar is on the primary screen.
    /// </summary>
    public static class ScreenHelper
    {
        /// <summary>
        /// The side of the primary screen that its working area leaves free; Bottom when the
        /// taskbar hides itself.
        /// </summary>
        public static TaskBarPos GetTaskBarPos()
        {
            var screen = Screen.PrimaryScreen;
            var bounds = screen.Bounds;
            var work = screen.WorkingArea;
            if (work.Top > bounds.Top)
                return TaskBarPos.Top;
            if (work.Left > bounds.Left)
                return TaskBarPos.Left;
            if (work.Right < bounds.Right)
                return TaskBarPos.Right;
            return TaskBarPos.Bottom;
        }
    }
}
