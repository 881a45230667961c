using System.Windows;
using Zenvitor.ZalveTec.ViewModel;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// 开启 USB 调试的两步引导（GuideUsbConnectViewModel）。最后一步的“开始控制”按钮以 DialogResult 为 true 关闭。
    /// </summary>
    public partial class GuideUsbConnect : Window
    {
        public GuideUsbConnect()
        {
            InitializeComponent();
            DataContext = new GuideUsbConnectViewModel();
        }
    }
}
