using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using Forms = System.Windows.Forms;

namespace Zenvitor.ZalveTec.Controls
{
    /// <summary>
    /// Tray icon for a window: wraps a Windows Forms NotifyIcon and its ContextMenuStrip. The menu
    /// items are given in XAML through StripMenuItems; the icon shows once the element is loaded
    /// and is removed when its window closes.
    /// </summary>
    public class NotifyAreaIcon : FrameworkElement
    {
        private readonly Forms.NotifyIcon notifyIcon = new Forms.NotifyIcon();

        /// <summary>
        /// Raised on a left click on the tray icon; the right button opens the menu.
        /// </summary>
        public event MouseButtonEventHandler MouseClick;

        public List<Forms.ToolStripMenuItem> StripMenuItems { get; } = new List<Forms.ToolStripMenuItem>();

        /// <summary>
        /// Tooltip of the tray icon.
        /// </summary>
        public string Text
        {
            get { return notifyIcon.Text; }
            set { notifyIcon.Text = value; }
        }

        public NotifyAreaIcon()
        {
            notifyIcon.MouseClick += NotifyIcon_MouseClick;
            Loaded += NotifyAreaIcon_Loaded;
        }

        private void NotifyAreaIcon_Loaded(object sender, RoutedEventArgs e)
        {
            if (notifyIcon.ContextMenuStrip != null)
            {
                return;
            }
            var menu = new Forms.ContextMenuStrip();
            menu.Items.AddRange(StripMenuItems.ToArray());
            notifyIcon.ContextMenuStrip = menu;
            notifyIcon.Icon = Icon.ExtractAssociatedIcon(Forms.Application.ExecutablePath);
            notifyIcon.Visible = true;

            var window = Window.GetWindow(this);
            if (window != null)
            {
                window.Closed += (s, args) => notifyIcon.Dispose();
            }
        }

        private void NotifyIcon_MouseClick(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Left)
            {
                MouseClick?.Invoke(this, new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left));
            }
        }
    }
}
