/*
 * Window bound to a new MessageTipWindowViewModel that closes itself when the view model raises
 * RequestClose; the handler is attached before the view model becomes the data context.
 */
using System.Windows;
using Zenvitor.ZalveTec.ViewModel;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// MessageTipWindow.xaml 的交互逻辑: the Bonjour service notice.
    /// </summary>
    public partial class MessageTipWindow : Window
    {
        public MessageTipWindow()
        {
            InitializeComponent();
            var vm = new MessageTipWindowViewModel();
            vm.RequestClose += (s, e) => Close();
            DataContext = vm;
        }
    }
}
