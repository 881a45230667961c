/*
 * Backs the small window shown while this PC is connected to a phone. It shows the logo, the app
 * name and the mirror label. Its commands disconnect the device, close the window passed as a
 * parameter, or restore and focus the main window.
 */
using Zenvitor.ZalveTec.Localization;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Media;

namespace Zenvitor.ZalveTec.ViewModel
{
    internal class PhoneToWindowConnectingViewModel : ObservableObject
    {
        private ImageSource winLogo;

        public ImageSource WinLogo
        {
            get { return winLogo; }
            set { Set(ref winLogo, value); }
        }

        private string appName;

        public string AppName
        {
            get { return appName; }
            set { Set(ref appName, value); }
        }

        private string currentPushContent;

        public string CurrentPushContent
        {
            get => currentPushContent;
            set => Set(ref currentPushContent, value);
        }

        public RelayCommand<object> CloseCommand { get; private set; }

        public RelayCommand ShowMainWindowCommand { get; private set; }

        public RelayCommand DisconnectCommand { get; private set; }


        private void CloseCommandImp(object obj)
        {
            // The command parameter is expected to be the window itself. The device is
            // disconnected before the window closes.
            var window = obj as Window;

            Disconnect();
            window.Close();
        }

        private void ShowMainWindowCommandImp()
        {
            // The main window is restored from minimized first, then brought to the foreground.
            global::ZalveTec.MainWindow.Instance.WindowState = WindowState.Normal;
            global::ZalveTec.MainWindow.Instance.Activate();
        }

        private void DisconnectCommandImp()
        {
            Disconnect();
        }

        public PhoneToWindowConnectingViewModel()
        {
            WinLogo = ImageResFileHelper.GetMulianSvgImage("logo");
            CurrentPushContent = LangEx.Get("Mirror");
            AppName = global::ZalveTec.App.Name;
            CloseCommand = new RelayCommand<object>(CloseCommandImp);
            ShowMainWindowCommand = new RelayCommand(ShowMainWindowCommandImp);
            DisconnectCommand = new RelayCommand(DisconnectCommandImp);



        }

        private void Disconnect()
        {
            // Shared by the close and disconnect commands, so both end the connection the same
            // way.
            WXCastServiceMgr.DisConnectEquip();

        }
    }
}
