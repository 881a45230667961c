/*
 * Drives one shared Expander used as a side panel. InitExpander stores it, and the Show and Close
 * methods open or close it and toggle the main view model's inner mask through the dispatcher.
 * InitExpander must run first, because both other methods use the stored expander directly.
 */
using ZalveTec;
using Zenvitor.ZalveTec.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Zenvitor.ZalveTec
{
    public static class ExpanderHelper
    {
        private static Expander expander;

        /// <summary>
        /// 初始化
        /// </summary>
        public static void InitExpander(Expander pander)
        {
            expander = pander;
        }

        /// <summary>
        /// 显示右边栏页面
        /// </summary>
        public static void ShowExpanderPage(ExpanderContentEnum content)
        {
            expander.IsExpanded = true;
            expander.ExpandDirection = ExpandDirection.Left;
            // Resetting to NULL first makes the next assignment a change, even when the same page
            // is shown again.
            expander.Content = ExpanderContentEnum.NULL;
            expander.Content = content;
            MainWindow.Instance.EndTips();
            Application.Current.Dispatcher.BeginInvoke(new Action(() => ViewModelLocator.Instance.Main.ShowMaskInner = true));
        }

        /// <summary>
        /// 关闭右边栏页面
        /// </summary>
        public static void CloseExpanderPage()
        {
            expander.IsExpanded = false;
            Application.Current.Dispatcher.BeginInvoke(new Action(() => ViewModelLocator.Instance.Main.ShowMaskInner = false));
        }
    }
}
