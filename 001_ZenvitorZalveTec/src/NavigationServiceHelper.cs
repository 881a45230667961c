/*
 * Routes page changes for the application's main Frame. InitService stores the frame and its
 * NavigationService, and until then NavigateToPage returns without doing anything. NavigateToPage
 * maps a FrameType to a page name and does nothing when the frame's current source already
 * contains that name. Otherwise it navigates either to a page object from that page class's
 * GetInstance method or to a XAML file under Views. GoHome and NavigateToMainPage choose the
 * FrameType and run on the UI dispatcher.
 */
using ZalveTec;
using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Zenvitor.ZalveTec
{
    public static class NavigationServiceHelper
    {
        private static Frame frameMgr;

        private static NavigationService navigationService;

        /// <summary>
        /// 初始化
        /// </summary>
        public static void InitService(Frame frame)
        {
            frameMgr = frame;
            navigationService = frame.NavigationService;
        }

        public static void GoHome()
        {
            // Dispatcher.Invoke blocks until the action has run on the UI thread; when it is
            // called from that thread, it runs the action at once.
            Application.Current.Dispatcher.Invoke(new Action(() => 
            {
                if (navigationService != null)
                    NavigateToPage(FrameType.PinCode);
            }));
        }

        public static void NavigateToMainPage()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // With at least one entry in ConnectMgr.connectInfos, the mirror page is chosen
                // when IsContainWindowMirror reports one and the phone page otherwise. With no
                // entries, the main window is restored to Normal before the PIN code page is
                // shown.
                if (ConnectMgr.connectInfos.Count > 0)
                {
                    if (ConnectMgr.IsContainWindowMirror())
                        NavigateToPage(FrameType.Mirror);
                    else
                        NavigateToPage(FrameType.Phone);
                }
                else
                {
                    MainWindow.Instance.WindowState = WindowState.Normal;
                    NavigateToPage(FrameType.PinCode);
                }
            }));
        }

        /// <summary>
        /// 跳转页面
        /// </summary>
        /// <param name="type">页面类型</param>
        /// <param name="flag">Pincode页面自动查找标志位</param>
        /// <param name="deviceid">连接设备ID，用于文件传输</param>
        public static void NavigateToPage(FrameType type, bool flag = false, int deviceid = 0)
        {
            if (navigationService == null)
                return;

            MainWindow.Instance.EndTips();
            string pageName = "";
            switch (type)
            {
                case FrameType.SearchAndConnected:
                    pageName = "SearchAndConnectPage";
                    break;
                case FrameType.Mirror:
                    pageName = "MirrorConnectPage";
                    break;
                case FrameType.Window:
                // These four frame types share one page name, so switching between them does not
                // navigate again once ConnectedPage is the current source.
                case FrameType.Phone:
                case FrameType.DLNA:
                case FrameType.WindowMirror:
                    pageName = "ConnectedPage";
                    break;
                case FrameType.PinCode:
                    pageName = "PinCodePage";
                    break;

                case FrameType.GuidePage:
                    pageName = "GuidePage";
                    break;
                case FrameType.PushConnected:
                    pageName = "PushConnectedPage";
                    break;
                case FrameType.Drawing:
                    pageName = "Drawing";
                    break;
                case FrameType.RemoteCast:
                    pageName = "RemoteCast";
                    break;
                case FrameType.Remote:
                    pageName = "Remote";
                    break;
                case FrameType.Usb:
                    pageName = "Usb";
                    break;
                // Any other frame type goes straight to the PIN code page, skipping the self
                // check, with the auto-search flag set to false.
                default:
                    Application.Current.Dispatcher.Invoke(new Action(() => navigationService.Navigate(PinCodePage.GetInstance(false))));
                    return;
            }

            Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        if (CheckSelf(pageName))
                        {
                            CheckPages(pageName, flag, deviceid);
                        }
                    }
            ));
        }

        /// <summary>
        /// Maps a page name back to a frame type: "Drawing" and "RemoteCast" return their own
        /// types, and every other string, null included, returns PinCode.
        /// </summary>
        private static FrameType GetFrameType(string str)
        {
            switch (str)
            {
                case "Drawing":
                    return FrameType.Drawing;
                case "RemoteCast":
                    return FrameType.RemoteCast;
                default:
                    return FrameType.PinCode;
            }
        }

        /// <summary>
        /// Reports whether navigation should happen. A null CurrentSource always allows it;
        /// otherwise the match is by substring, so a current source of
        /// \Views\MirrorConnectPage.xaml blocks another request for MirrorConnectPage.
        /// </summary>
        private static bool CheckSelf(string pageName)
        {
            if (navigationService.CurrentSource == null)
            {
                return true;
            }
            else
            {
                return !navigationService.CurrentSource.OriginalString.Contains(pageName);
            }
        }

        /// <summary>
        /// Page names with a GetInstance method reuse that page object. The flag reaches only
        /// PinCodePage and PushConnectedPage, and deviceid reaches only PushConnectedPage. The
        /// remaining names (SearchAndConnectPage, MirrorConnectPage and ConnectedPage) load
        /// \Views\&lt;name&gt;.xaml by relative URI.
        /// </summary>
        private static void CheckPages(string str, bool flag, int deviceid)
        {
            switch (str)
            {
                case "PinCodePage":
                    navigationService.Navigate(PinCodePage.GetInstance(flag));
                    break;
                case "GuidePage":
                    navigationService.Navigate(GuidePage.GetInstance());
                    break;
                case "PushConnectedPage":
                    navigationService.Navigate(PushConnectedPage.GetPushConnectedPageInstance(deviceid, flag));
                    break;
                case "RemoteCast":
                    navigationService.Navigate(RemoteCastPage.GetInstance());
                    break;
                case "Drawing":
                    navigationService.Navigate(DrawingPage.GetInstance());
                    break;
                case "Remote":
                    navigationService.Navigate(RemotePage.GetInstance());
                    break;
                case "Usb":
                    navigationService.Navigate(UsbPage.GetInstance());
                    break;
                default:
                    navigationService.Navigate(new Uri(@"\Views\" + str + ".xaml", UriKind.Relative));
                    break;
            }
        }
    }
}
