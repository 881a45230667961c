using System.Windows;
using Zenvitor.ZalveTec.ViewModel;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// ChoosePushWindow.xaml 的交互逻辑: picks the screen or window to share; closes with the view
    /// model's WindowResult.
    /// </summary>
    public partial class ChoosePushWindow : Window
    {
        public ChoosePushWindow()
        {
            InitializeComponent();
            DataContext = new ChoosePushWindowViewModel();
        }
    }
}
