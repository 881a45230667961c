using System.Windows;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// Dialog on PlugDownloadViewModel (add-on download, with progress) or PurchaseVipViewModel
    /// (premium feature prompt); closes with the view model's WindowResult.
    /// </summary>
    public partial class EquityDialogWindow : Window
    {
        public EquityDialogWindow(object dataContext)
        {
            InitializeComponent();
            DataContext = dataContext;
        }
    }
}
