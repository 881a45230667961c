/*
 * Once the guide animation finishes, the page hides the guide and, on first launch only, starts
 * tips, opens the PIN code frame and shows a promotion two seconds later.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using Zenvitor.ZalveTec.ViewModel;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// GuidePage.xaml 的交互逻辑
    /// </summary>
    public partial class GuidePage : Page
    {
        public static GuidePage GetInstance()
        {
            return SingletonBase<GuidePage>.GetInstance();
        }

        public GuidePage()
        {
            InitializeComponent();
            this.DataContext = new GuidePageViewModel();

        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            ViewModelLocator.Instance.Main.ShowGuidePage = false;
            if (AppSettings.IsFirstLanuch)
            {
                global::ZalveTec.MainWindow.Instance.StartTips();
                NavigationServiceHelper.NavigateToPage(FrameType.PinCode);
                // Clearing the flag means later storyboard completions only hide the guide.
                AppSettings.IsFirstLanuch = false;
                // The task is not awaited, so the handler returns at once while the delay runs
                // separately.
                Task.Factory.StartNew(async () =>
                {
                    await Task.Delay(2000);
                    Account.ShowPromoteLocal(1);
                });
            }
        }
    }
}
