/*
 * Code-behind for a tip window whose constructor only loads the components declared in XAML.
 */
using System.Windows;

namespace Zenvitor.ZalveTec.Views.PhoneWindows
{
    /// <summary>
    /// TipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TipWindow : Window
    {
        public TipWindow()
        {
            InitializeComponent();
        }
    }
}
