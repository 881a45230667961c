using System.Windows.Controls;
using Zenvitor.ZalveTec.ViewModel;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// PushConnectedPage.xaml 的交互逻辑: sharing this PC's screen or a window to one device.
    /// </summary>
    public partial class PushConnectedPage : Page
    {
        private static PushConnectedPage instance;

        /// <summary>
        /// newConnection is true for a fresh connection (a new page, which opens the chooser), false
        /// on a return to the page of the current share.
        /// </summary>
        public static PushConnectedPage GetPushConnectedPageInstance(int deviceId, bool newConnection)
        {
            if (newConnection || instance == null)
            {
                instance = new PushConnectedPage(deviceId);
            }
            return instance;
        }

        public PushConnectedPage(int deviceId)
        {
            InitializeComponent();
            DataContext = new PushConnectedPageViewModel(deviceId);
        }
    }
}
