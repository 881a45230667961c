using System.Windows;
using System.Windows.Controls;
using Zenvitor.ZalveTec.Localization;

namespace Zenvitor.ZalveTec.Views
{
    /// <summary>
    /// ConnectedPage.xaml 的交互逻辑: the received mirroring connections (ConnectMgr.connectInfos),
    /// each with a disconnect, and one disconnect for all. Reached by URI.
    /// </summary>
    public partial class ConnectedPage : Page
    {
        public ConnectedPage()
        {
            InitializeComponent();
            btnDisconnectAll.Content = LangEx.Get("disconnect");
        }

        /// <summary>
        /// The item button's Tag holds the connection id.
        /// </summary>
        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            WXCastServiceMgr.StopStream((int)((Button)sender).Tag);
        }

        private void DisconnectAll_Click(object sender, RoutedEventArgs e)
        {
            WXCastServiceMgr.DisConnectEquip();
        }
    }
}
