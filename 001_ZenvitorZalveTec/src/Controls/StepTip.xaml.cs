using System;
using System.Windows;
using System.Windows.Controls;

namespace Zenvitor.ZalveTec.Controls
{
    /// <summary>
    /// StepTip.xaml 的交互逻辑: one step of a guided tour, drawn from its GuideModel.
    /// </summary>
    public partial class StepTip : UserControl
    {
        /// <summary>
        /// Where the tip sits: top (the default) below-left of its target, the others below-right.
        /// </summary>
        public enum TipType
        {
            top,
            QrCode
        }

        public event Action OnNext;

        public event Action OnClosed;

        public StepTip(GuideModel guideModel)
        {
            InitializeComponent();
            DataContext = guideModel;
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            OnNext?.Invoke();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            OnClosed?.Invoke();
        }
    }
}
