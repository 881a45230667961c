using System.Windows.Controls;
using Zenvitor.ZalveTec.ViewModel;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// UsbPage.xaml 的交互逻辑
    /// </summary>
    public partial class UsbPage : Page
    {
        public static UsbPage GetInstance()
        {
            return SingletonBase<UsbPage>.GetInstance();
        }

        public UsbPage()
        {
            InitializeComponent();
            this.DataContext = new UsbPageViewModel();
        }
    }
}
