/*
 * Shows a dialog as an in-window modal overlay. A static host panel, registered through the
 * DialogParent attached property or SetDialogPanel, receives a Grid wrapping the dialog. A nested
 * dispatcher frame then blocks the caller until a button handler stops it. ModalInvoke runs the
 * caller's action, calls LoadUI, pushes the modal state and frame, and in its finally calls
 * UnLoadUI and PopupModal. The static isInvoking flag is raised by LoadUI and cleared by UnLoadUI,
 * so a second ModalInvoke returns at once while an overlay is up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Zenvitor.ZalveTec.Controls
{
    public abstract class Dialog : UserControl
    {
        /// <summary>
        /// One host panel is shared by every dialog. The last panel registered replaces any earlier
        /// one, and LoadUI, Invoke and UnLoadUI all need it set first.
        /// </summary>
        protected static Panel contentPanel;
        protected static bool isInvoking = false;
        /// <summary>
        /// Only a change to true on a Panel registers it. Setting the property back to false leaves
        /// the host panel as it is.
        /// </summary>
        public static readonly DependencyProperty DialogParentProperty = DependencyProperty.RegisterAttached("DialogParent", typeof(bool), typeof(Dialog), new PropertyMetadata(false, (o, args) =>
        {
            if((bool)args.NewValue)
            {
                var panel = o as Panel;
                if(panel != null)
                    SetDialogPanel(panel);
            }
        }));
        private DispatcherFrame frame;

        protected Dialog()
        {
        }

        public DialogResultLocal DialogResult { get; protected set; }

        public static void SetDialogParent(DependencyObject element, bool value)
        {
            element.SetValue(DialogParentProperty, value);
        }

        public static bool GetDialogParent(DependencyObject element)
        {
            return (bool)element.GetValue(DialogParentProperty);
        }

        public static void SetDialogPanel(Panel panel)
        {
            contentPanel = panel;
        }

        protected static void ModalInvoke(Dialog dialog, Action del, bool isTrans = false)
        {
            // A call made while another overlay is shown returns without running del or showing
            // the dialog.
            if(isInvoking)
                return;
            del.Invoke();
            LoadUI(dialog, isTrans);
            try
            {
                ComponentDispatcher.PushModal();
                dialog.frame = new DispatcherFrame(true);

                // Capturing to the main window and releasing at once leaves no element holding
                // mouse capture when the overlay takes over.
                Mouse.Capture(Application.Current.MainWindow, CaptureMode.Element);
                Application.Current.MainWindow.ReleaseMouseCapture();
                // Blocks here, still pumping messages, until PopupModal sets Continue to false.
                // The finally then removes the top overlay.
                Dispatcher.PushFrame(dialog.frame);
            }
            finally
            {
                UnLoadUI();
                dialog.PopupModal();
            }
        }

        /// <summary>
        /// Can run twice for one dialog, once from a button and once from the finally in
        /// ModalInvoke; only the first call, while the frame still runs, pops the modal state.
        /// </summary>
        protected void PopupModal()
        {
            if(frame == null || !frame.Continue)
                return;
            frame.Continue = false;
            ComponentDispatcher.PopModal();
        }

        protected virtual void ButtonLeft_Click(object sender, RoutedEventArgs e)
        {
            // The result is set before PopupModal, so it is in place once PushFrame returns in
            // ModalInvoke.
            DialogResult = DialogResultLocal.Cancel;
            PopupModal();
        }

        protected virtual void ButtonRight_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = DialogResultLocal.OK;
            PopupModal();
        }

        protected virtual void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = DialogResultLocal.Close;
            PopupModal();
        }

        public static void LoadUI(Dialog dialog, bool isTrans)
        {
            isInvoking = true;
            contentPanel.IsHitTestVisible = true;
            dialog.HorizontalAlignment = HorizontalAlignment.Center;
            dialog.VerticalAlignment = VerticalAlignment.Center;

            var grid = new Grid();
            // Unless isTrans is set, the wrapper gets a black backdrop at alpha 165 of 255, about
            // 65% opaque. Hit testing on the panel lets the overlay take clicks meant for controls
            // beneath it.
            if(!isTrans)
                grid.Background = new SolidColorBrush(Color.FromArgb(165, 0, 0, 0));
            grid.Children.Add(dialog);
            contentPanel.Children.Add(grid);
        }

        public static void Invoke(Action action)
        {
            contentPanel.IsHitTestVisible = true;
            var grid = new Grid
            {
                Background = new SolidColorBrush(Color.FromArgb(165, 0, 0, 255))
            };
            contentPanel.Children.Add(grid);
            action.Invoke();
            // A count above 1 means another overlay still sits on the panel, so only this grid is
            // removed. Otherwise the panel is emptied and made click-through again.
            if(contentPanel.Children.Count > 1)
            {
                contentPanel.Children.Remove(grid);
            }
            else
            {
                contentPanel.Children.Clear();
                contentPanel.IsHitTestVisible = false;
                contentPanel.Background = new SolidColorBrush(Colors.Transparent);
            }
        }

        public static void UnLoadUI()
        {
            if(contentPanel.Children.Count > 1)
            {
                // Removes the most recently added child, which is the topmost overlay.
                contentPanel.Children.RemoveAt(contentPanel.Children.Count - 1);
            }
            else
            {
                contentPanel.Children.Clear();
                contentPanel.IsHitTestVisible = false;
                contentPanel.Background = new SolidColorBrush(Colors.Transparent);
            }
            // The flag is cleared whichever branch ran, so the next ModalInvoke can show a dialog
            // again.
            isInvoking = false;
        }
    }
}
