/*
 * Trial-over dialog code-behind: once the XAML layout loads, a new view model becomes its data
 * context.
 */
using Zenvitor.ZalveTec.ViewModel;
using System.Windows;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// TrialOverDialogWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TrialOverDialogWindow : Window
    {
        public TrialOverDialogWindow()
        {
            InitializeComponent();
            this.DataContext = new TrialOverDialogWindowViewModel();
        }
    }
}
