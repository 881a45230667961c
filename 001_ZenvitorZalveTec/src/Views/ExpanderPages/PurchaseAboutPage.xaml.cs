/*
 * Loads the page's XAML layout and binds it to a view model created just for this page.
 */
using Zenvitor.ZalveTec.ViewModel;
using System.Windows.Controls;

namespace Zenvitor.ZalveTec.Views.ExpanderPages
{
    /// <summary>
    /// PurchaseAboutPage.xaml 的交互逻辑
    /// </summary>
    public partial class PurchaseAboutPage : Page
    {
        public PurchaseAboutPage()
        {
            InitializeComponent();
            // Each new page creates its own view model, so pages never share bound state.
            this.DataContext = new PurchaseAboutPageViewModel();
        }
    }
}
