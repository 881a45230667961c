using Zenvitor.ZalveTec.ViewModel;
using System.Windows.Controls;

namespace Zenvitor.ZalveTec.Views.ExpanderPages
{
    /// <summary>
    /// Settings panel shown in the main window's side expander (ExpanderContentEnum.Setting). A new
    /// panel, and so a new view model read from AppSettings, is made each time the panel opens.
    /// </summary>
    public partial class SettingPage : UserControl
    {
        public SettingPage()
        {
            InitializeComponent();
            DataContext = new SettingPageViewModel();
        }
    }
}
