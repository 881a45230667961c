using System;
using System.Windows;

namespace Zenvitor.ZalveTec.Helper
{
    /// <summary>
    /// The one glue between dialog view models and their windows: a view model sets WindowResult,
    /// the window binds it with DialogCloser.DialogResult="{Binding WindowResult}", and the value
    /// becomes the window's DialogResult, which closes it and is what ShowDialog returns.
    /// </summary>
    public static class DialogCloser
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached("DialogResult", typeof(bool?), typeof(DialogCloser), new PropertyMetadata(null, OnDialogResultChanged));

        public static bool? GetDialogResult(Window target)
        {
            return (bool?)target.GetValue(DialogResultProperty);
        }

        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }

        /// <summary>
        /// Null is the starting value and closes nothing. A view model may set the result from a
        /// worker thread, so it is applied on the window's own thread.
        /// </summary>
        private static void OnDialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;
            var result = (bool?)e.NewValue;
            if (window == null || result == null)
            {
                return;
            }

            if (window.Dispatcher.CheckAccess())
            {
                Apply(window, result);
            }
            else
            {
                window.Dispatcher.BeginInvoke(new Action(() => Apply(window, result)));
            }
        }

        /// <summary>
        /// Every window served is opened with ShowDialog; one already closed is left alone.
        /// </summary>
        private static void Apply(Window window, bool? result)
        {
            try
            {
                window.DialogResult = result;
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
