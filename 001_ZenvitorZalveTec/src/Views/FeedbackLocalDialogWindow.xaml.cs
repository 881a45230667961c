/*
 * Feedback dialog code-behind: after loading its XAML layout, the window binds to a new view model
 * that supplies its behavior.
 */
using Zenvitor.ZalveTec.ViewModel;
using System.Windows;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// FeedbackLocalDialogWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackLocalDialogWindow : Window
    {
        public FeedbackLocalDialogWindow()
        {
            InitializeComponent();
            this.DataContext = new FeedbackLocalDialogWindowViewModel();
        }
    }
}
