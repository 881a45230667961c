/*
 * The view model behind the main window. It fills the localized tooltips and images, builds the
 * workspace module list, and turns menu, account and module clicks into navigation, dialogs and
 * recorded events. The constructor runs ChangeLang before anything reads WorkSpaceList, starts the
 * cast service, hooks window and account events, and applies the current login state once. After
 * the window loads, its handle is used to register hotkeys and a message hook. Hotkeys are passed
 * to the parent-window manager, and WM_COPYDATA restores a minimized window. Closing either hides
 * the window to the tray by cancelling the close, or runs UnInit, which records exit events,
 * cleans up mirroring and stops the cast service.
 */
using Zenvitor.ZalveTec;
using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.GroupControl;
using Zenvitor.ZalveTec.Helper;
using Zenvitor.ZalveTec.Utils;
using Zenvitor.ZalveTec.Views;
using Zenvitor.ZalveTec.Views.ExpanderPages;
using Zenvitor.CommUtilities.Native;
using ZalveTec;
using GalaSoft.MvvmLight.Command;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Zenvitor.ZalveTec.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MainViewModel));
        /// <summary>
        /// Win32 message id checked in both the thread preprocess handler and the HwndSource hook.
        /// Either path restores a minimized window when it sees this message.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;
        private string titleName;
        private ImageSource mainLogo;
        private bool isActived;
        private bool showMask;
        private bool isChn;
        private bool showMaskInner;
        private bool isWindowMax;
        private string minTips;
        private string maxTips;
        private string closeTips;
        private string restoreTips;
        private string menuTips;
        private string accountTips;
        private string vipTips;
        private bool workspaceEnable;

        private ImageSource accountNormalImage;
        private ImageSource accountHoverImage;
        private ImageSource accountPressedImage;
        private ImageSource purchaseImage;
        private ImageSource vipImage;
        private bool isExpanded;

        private List<ModuleChooseInfo> workSpaceList;
        private ModuleChooseInfo selectedItem;
        private string workspaceStr;
        /// <summary>
        /// The default of true is replaced in the constructor by AppSettings.IsFirstLanuch.
        /// </summary>
        private bool showGuidePage = true;
        private ImageSource workspaceImage;
        public string TitleName
        {
            get { return titleName; }
            set { Set(ref titleName , value); }
        }

        public ImageSource MainLogo
        {
            get
            { return mainLogo; }
            set
            {
                Set(ref mainLogo , value);
            }
        }

        public bool IsActived
        {
            get { return isActived; }
            set
            {
                Set(ref isActived , value);
            }
        }

        public bool ShowMask
        {
            get { return showMask; }
            set
            {
                Set(ref showMask , value);
            }
        }

        public bool IsChn
        {
            get { return isChn; }
            set
            {
                Set(ref isChn , value);
            }
        }

        public bool ShowMaskInner
        {
            get { return showMaskInner; }
            set
            {
                Set(ref showMaskInner , value);
            }
        }

        public bool IsWindowMax
        {
            get { return isWindowMax; }
            set
            {
                Set(ref isWindowMax , value);
            }
        }

        public bool ShowGuidePage
        {
            get { return showGuidePage; }
            set
            {
                Set(ref showGuidePage , value);
            }
        }

        public string MinTips
        {
            get { return minTips; }
            set
            {
                Set(ref minTips , value);
            }
        }

        public string MaxTips
        {
            get { return maxTips; }
            set
            {
                Set(ref maxTips , value);
            }
        }

        public string CloseTips
        {
            get { return closeTips; }
            set
            {
                Set(ref closeTips , value);
            }
        }

        public string RestoreTips
        {
            get { return restoreTips; }
            set
            {
                Set(ref restoreTips , value);
            }
        }

        public string MenuTips
        {
            get { return menuTips; }
            set
            {
                Set(ref menuTips , value);
            }
        }

        public string AccountTips
        {
            get { return accountTips; }
            set
            {
                Set(ref accountTips , value);
            }
        }

        public string VipTips
        {
            get { return vipTips; }
            set
            {
                Set(ref vipTips , value);
            }
        }

        public bool WorkspaceEnable
        {
            get { return workspaceEnable; }
            set
            {
                Set(ref workspaceEnable , value);
            }
        }

        public ImageSource AccountNormalImage
        {
            get { return accountNormalImage; }
            set
            {
                Set(ref accountNormalImage , value);
            }
        }

        public ImageSource AccountHoverImage
        {
            get { return accountHoverImage; }
            set
            {
                Set(ref accountHoverImage , value);
            }
        }

        public ImageSource AccountPressedImage
        {
            get { return accountPressedImage; }
            set
            {
                Set(ref accountPressedImage , value);
            }
        }

        public ImageSource PurchaseImage
        {
            get { return purchaseImage; }
            set
            {
                Set(ref purchaseImage , value);
            }
        }

        public ImageSource VipImage
        {
            get { return vipImage; }
            set
            {
                Set(ref vipImage , value);
            }
        }

        /// <summary>
        /// Unlike the other properties, this one assigns the field directly instead of going
        /// through Set, so no change notification is raised from here. Only a change from true to
        /// false also clears ShowMaskInner.
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded != value)
                {
                    if (isExpanded)
                    {
                        ShowMaskInner = false;
                    }

                    isExpanded = value;
                }
            }
        }

        public List<ModuleChooseInfo> WorkSpaceList
        {
            get { return workSpaceList; }
            set { Set(ref workSpaceList , value); }
        }

        public ModuleChooseInfo SelectedItem
        {
            get { return selectedItem; }
            set
            {
                Set(ref selectedItem , value);
            }
        }

        public string WorkspaceStr
        {
            get { return workspaceStr; }
            set
            {
                Set(ref workspaceStr , value);
            }
        }

        public ImageSource WorkspaceImage
        {
            get { return workspaceImage; }
            set
            {
                Set(ref workspaceImage , value);
            }
        }
        /// <summary>
        /// Order matters here. ChangeLang fills WorkSpaceList, which is read further down to pick
        /// the first module. MainWindow.Instance must already exist, because its events are
        /// subscribed below.
        /// </summary>
        public MainViewModel()
        {
            ChangeLang();
            StartAmcast();

            ShowGuidePage = AppSettings.IsFirstLanuch;
            WorkspaceEnable = AppSettings.IsExpandVersion;
            MainLogo = ImageResFileHelper.GetMulianSvgImage("logo");

            AccountCommand = new RelayCommand(AccountCommandImp);
            OnLoadedCommand = new RelayCommand(OnLoadedCommandImp);
            OnUnLoadedCommand = new RelayCommand(OnUnLoadedCommandImp);

            WorkspaceCommand = new RelayCommand(WorkspaceCommandImp);
            OnClosingCommand = new RelayCommand(OnClosingCommandImp);

            MenuItem1Command = new RelayCommand(SettingCommandImp);
            MenuItem2Command = new RelayCommand(FeedbackCommandImp);
            MenuItem3Command = new RelayCommand(HelpCommandImp);
            MenuItem4Command = new RelayCommand(AboutUsCommandImp);
            MenuItem5Command = new RelayCommand(ConnectUsCommandImp);
            PurchaseVipCommand = new RelayCommand(PurchaseVipCommandImp);
            PlugChooseCommand = new RelayCommand<object>(PlugChooseCommandImp);



            GoHomeCommand = new RelayCommand(GoHomeCommandImp);
            CommunityCommand = new RelayCommand(CommunityCommandImp);
            MainWindow.Instance.Loaded += MainWindow_Loaded;
            MainWindow.Instance.Unloaded += MainWindow_Unloaded;
            MainWindow.Instance.Closing += MainWindow_Closing;
            MainWindow.Instance.StateChanged += Instance_StateChanged;
            Account.PassportLoginedStatusChanged += Account_PassportLoginedStatusChanged;
            Account.PassportActivatedStatusChanged += Account_PassportActivatedStatusChanged;
            // Called directly so the account images match the current login state without waiting
            // for the first event. VipImage is only set when the activation event fires, while
            // IsActived is copied below.
            Account_PassportLoginedStatusChanged();
            if (WorkSpaceList.Count>0)
            {
                SelectedItem = WorkSpaceList.First();
            }
            
            IsActived = Account.IsActived;
        }

        private void CommunityCommandImp()
        {
            Urls.OpenDiscord();
        }

        private void PlugChooseCommandImp(object obj)
        {
            // The command parameter is expected to be a ModuleChooseInfo bound from the module
            // list.
            ModuleChooseInfo module = obj as ModuleChooseInfo;
            
            switch (module.FrameTypeTag)
            {
                // These three modules navigate to their own frame type, with false and 0 as the
                // remaining arguments.
                case FrameType.RemoteCast:
                case FrameType.Drawing:
                case FrameType.Remote:
                    NavigationServiceHelper.NavigateToPage(module.FrameTypeTag, false, 0);
                    break;
                case FrameType.Usb:
                    NavigationServiceHelper.NavigateToPage(FrameType.Usb, false, 0);
                    break;
                // For every other module the checks run in a fixed order. First comes a one-time
                // login prompt. Then, if any connection exists, the Phone page opens. Otherwise a
                // non-zero connect id opens PushConnected with that id. Only when none of these
                // apply does the module's own page open, with true, and the ClickModule event get
                // recorded.
                default:
                    if (AppSettings.NeedNotifyLogin)
                    {
                        // The flag is cleared before the prompt is shown, so the prompt appears at
                        // most once while the setting stays false.
                        AppSettings.NeedNotifyLogin = false;
                        Account.DisplayLogin(-1);
                    }
                    var connectCount = ConnectMgr.connectInfos.Count;
                    if (connectCount > 0)
                    {
                        NavigationServiceHelper.NavigateToPage(FrameType.Phone, false, 0);
                        return;
                    }
                    int connectId = WXCastServiceMgr.GetConnectId();
                    if (connectId != 0)
                    {
                        NavigationServiceHelper.NavigateToPage(FrameType.PushConnected, false, connectId);
                        return;
                    }
                    NavigationServiceHelper.NavigateToPage(module.FrameTypeTag, true, 0);
                    BehaviorData.AddEventEX("ClickModule" , "mirror" , "1");
                    break;
            }
            // Reached only through a break. The two early returns above skip showing the
            // workspace.
            MainWindow.Instance.ShowWorkspace(module.FrameTypeTag);
        }

        private void WorkspaceCommandImp()
        {
            // Flips the flag and the window's workspace panel together, so both stay in step.
            WorkspaceEnable = !WorkspaceEnable;
            MainWindow.Instance.ShowOrCloseWorkspace();
        }

        public void SetWorkspaceSelected(FrameType currentFrame)
        {
            // Find returns null when no module has that frame type, which clears the selection.
            SelectedItem = WorkSpaceList.Find((o) => o.FrameTypeTag == currentFrame);
        }
        private void ConnectUsCommandImp()
        {
            BehaviorData.AddEventEX("ClickMenu" , "contact" , "1");
            Urls.OpenEnterpriseHelp();
        }
        private void Account_PassportActivatedStatusChanged()
        {
            // Marshals to the UI thread so the bound properties are set there, whichever thread
            // raised the event. Invoke blocks the raiser until the update is done.
            Application.Current.Dispatcher.Invoke(() =>
            {
                IsActived = Account.IsActived;
                VipImage = ImageResFileHelper.GetMulianSvgImage(Account.IsActived ? "vipIcon" : "notVipIcon");
            });
        }
        private void Account_PassportLoginedStatusChanged()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // When logged in, all three button states show the avatar from AvatarUrl. When
                // logged out, the hover and pressed states share the same "accountPress" icon.
                if (Account.IsLogged)
                {
                    MainWindow.Instance.EndTips();
                    AccountNormalImage = Helper.ImageHelper.GetPictureSource(Account.AvatarUrl);
                    AccountHoverImage = Helper.ImageHelper.GetPictureSource(Account.AvatarUrl);
                    AccountPressedImage = Helper.ImageHelper.GetPictureSource(Account.AvatarUrl);
                }
                else
                {
                    AccountNormalImage = ImageResFileHelper.GetMulianSvgImage("accountNormal");
                    AccountHoverImage = ImageResFileHelper.GetMulianSvgImage("accountPress");
                    AccountPressedImage = ImageResFileHelper.GetMulianSvgImage("accountPress");
                }
            });
        }

        /// <summary>
        /// Reapplies every localized string and image. It also rebuilds WorkSpaceList from
        /// PlugInfoHelper, which replaces the list but leaves SelectedItem unchanged.
        /// </summary>
        protected override void ChangeLang()
        {
            TitleName = Localization.LangEx.Get("Brand");
            VipTips = Localization.LangEx.Get("VIP");
            MenuTips = Localization.LangEx.Get("Menu");
            AccountTips = Localization.LangEx.Get("Me");
            MinTips = Localization.LangEx.Get("Minimize");
            MaxTips = Localization.LangEx.Get("Maxmize");
            RestoreTips = Localization.LangEx.Get("Restore");
            CloseTips = Localization.LangEx.Get("Close");
            // The image name is "purchase" with the suffix from Urls.GetShort() appended.
            PurchaseImage = ImageResFileHelper.GetPngImage("purchase" + Urls.GetShort(), true);
            WorkSpaceList = PlugInfoHelper.InitInfo();
            IsChn = AppSettings.IsChineseSimplified;
        }
        /// <summary>
        /// The sender is taken as the window itself. Maximized maps to true, while Normal and
        /// Minimized both map to false.
        /// </summary>
        private void Instance_StateChanged(object sender, EventArgs e)
        {
            var instance = sender as Window;
            if (instance.WindowState == WindowState.Maximized)
            {
                IsWindowMax = true;
            }
            else
            {
                IsWindowMax = false;
            }
        }

        public RelayCommand AccountCommand { get; set; }

        public RelayCommand WorkspaceCommand { get; set; }

        public RelayCommand OnLoadedCommand { get; set; }

        public RelayCommand OnUnLoadedCommand { get; set; }

        public RelayCommand OnClosingCommand { get; set; }

        public RelayCommand MenuItem1Command { get; set; }
        public RelayCommand MenuItem2Command { get; set; }
        public RelayCommand MenuItem3Command { get; set; }
        public RelayCommand MenuItem4Command { get; set; }
        public RelayCommand MenuItem5Command { get; set; }
        public RelayCommand PurchaseVipCommand { get; set; }
        public RelayCommand GoHomeCommand { get; set; }
        public RelayCommand CommunityCommand { get; set; }
        public RelayCommand<object> PlugChooseCommand { get; set; }
        /// <summary>
        /// Closes the workspace panel before navigating home, so the panel is not left open over
        /// the home page.
        /// </summary>
        private void GoHomeCommandImp()
        {
            MainWindow.Instance.CloseWorkspace();
            NavigationServiceHelper.GoHome();
        }
        private void PurchaseVipCommandImp()
        {
            Account.ShowPurchaseWindow(0 , PaySource.QYButton.ToString() , -1);
        }
        private void SettingCommandImp()
        {
            BehaviorData.AddEventEX("ClickMenu" , "setting" , "1");
            ExpanderHelper.ShowExpanderPage(ExpanderContentEnum.Setting);
        }
        /// <summary>
        /// Attaches every file in the log folder under UserAppDataPath, then submits. If
        /// enumeration fails, for example because the folder is missing, the error is logged and
        /// the feedback is still submitted. Any files added before the failure stay attached.
        /// </summary>
        private void FeedbackCommandImp()
        {
            BehaviorData.AddEventEX("ClickMenu" , "feedback" , "1");
            try
            {
                foreach (var logFile in Directory.EnumerateFiles(Path.Combine(AppSettings.UserAppDataPath , "log\\") , "*"))
                {
                    Feedback.AddLogFile(logFile , false);
                }
            }
            catch (System.Exception ex)
            {
                log.ErrorFormat("Error in feedback adding log, {0}." , ex.Message);
            }
            Feedback.SubmitFeedback();
        }
        private void HelpCommandImp()
        {
            // Starts the help address through the shell, which opens it in the default handler.
            System.Diagnostics.Process.Start(Urls.GetHelp("faq/how-to-use-windows-letsview.html"));
        }
        private void AboutUsCommandImp()
        {
            BehaviorData.AddEventEX("ClickMenu" , "about" , "1");
            // Shown modeless, but owned by the main window, so WPF keeps it above its owner and
            // closes it along with the owner.
            AboutUs au = new AboutUs();
            au.Owner = MainWindow.Instance;
            au.Show();
        }
        private void AccountCommandImp()
        {
            Account.Display(-1);
        }
        /// <summary>
        /// The window's lifecycle work happens in the window event handlers subscribed in the
        /// constructor, not in these command bodies.
        /// </summary>
        private void OnLoadedCommandImp()
        {
        }

        private void OnUnLoadedCommandImp()
        {
        }

        private void OnClosingCommandImp()
        {
        }

        private void StartAmcast()
        {
            WXCastServiceMgr.StartService();
        }

        /// <summary>
        /// When ConnectionHelper says no more equipment can connect, this returns 0 without asking
        /// the user. Otherwise the answer comes from the authorization dialog. The initial 1 is
        /// always overwritten.
        /// </summary>
        private int AmCastServiceMgr_OnSendAuthority(ulong id)
        {
            int result = 1;
            if (ConnectionHelper.CanConnectMoreEquip)
            {
                result = GetAuthorityFromWin("AppIsAllowMirror" , "");
            }
            else
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Blocks the calling thread until the user answers a dialog that runs on the UI thread. It
        /// returns 1 for acceptance and 0 for rejection or any exception. Calling it from the UI
        /// thread would hang, because the queued dialog could never run while that thread sleeps.
        /// </summary>
        public int GetAuthorityFromWin(string key , string name)
        {
            bool dialogClosed = false;
            bool result = false;
            Application.Current.Dispatcher.InvokeAsync(new Action(() => {
                AuthorizationWindow authorizationWindow = new AuthorizationWindow(key , name);
                authorizationWindow.Owner = MainWindow.Instance;
                try
                {
                    authorizationWindow.ShowDialog();
                    // If the dialog closes without setting DialogResult, Value throws. The catch
                    // then turns that into a refusal.
                    result = authorizationWindow.DialogResult.Value;
                }
                catch (System.Exception)
                {
                    result = false;
                }
                dialogClosed = true;
            }));
            // dialogClosed is set only after ShowDialog returns, so the wait can last as long as the
            // dialog stays open; the answer can arrive up to 500 ms before it is seen.
            while (!dialogClosed)
            {
                Thread.Sleep(500);
            }
            return result ? 1 : 0;
        }

        public void MinimizeMainWindow()
        {
            // Because the lambda is async, Invoke returns as soon as the lambda reaches its first
            // await. The caller does not wait the 200 ms, and the activation and minimize happen
            // later on the UI thread.
            Application.Current.Dispatcher.Invoke<Task>(new Func<Task>(async () =>
            {
                await Task.Delay(200);
                ParentWindowMgr.ActivateAll();
                MainWindow.Instance.WindowState = WindowState.Minimized;
            }));
        }

        public void ResumeMainWin()
        {
            // Restores the window to Normal and activates it before activating its child windows.
            // A failure with the children is logged and does not undo the restore.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MainWindow.Instance.WindowState = WindowState.Normal;
                MainWindow.Instance.Activate();
                try
                {
                    WindowManager.ActivateAllChildWindow(MainWindow.Instance.Handle);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Activate mainwindow child error! {0}" , ex.Message);
                }
            }));
        }
        /// <summary>
        /// Runs on Loaded because the window handle is used here. The handle is saved, hotkeys are
        /// registered against it, and two message paths are attached: the thread message
        /// preprocessor and a hook on the window procedure.
        /// </summary>
        private void MainWindow_Loaded(object sender , RoutedEventArgs e)
        {
            AppSettings.SaveMainWindowHandle(MainWindow.Instance.Handle);
            HotKeyHelper.InitHotKey(MainWindow.Instance.Handle);
            ComponentDispatcher.ThreadPreprocessMessage += ComponentDispatcher_ThreadPreprocessMessage;
            HwndSource.FromHwnd(MainWindow.Instance.Handle).AddHook(HotKeyHook);
        }

        /// <summary>
        /// Sees messages from the thread queue before they are dispatched. handled is never set, so
        /// every message continues through normal processing.
        /// </summary>
        private void ComponentDispatcher_ThreadPreprocessMessage(ref MSG msg , ref bool handled)
        {
            if (msg.message == HotKeyHelper.WM_HOTKEY)
            {
                // The hotkey id in wParam indexes currentHotKeys directly; an id missing from that
                // collection throws here rather than reaching the default branch.
                switch (HotKeyHelper.currentHotKeys[msg.wParam.ToInt32()])
                {
                    // This hotkey is recognised but triggers no action.
                    case HotKeyAction.SimpleModeAction:
                        break;
                    case HotKeyAction.FullScreenAction:
                        ParentWindowMgr.FullScreenFirst();
                        break;
                    case HotKeyAction.TopMostAction:
                        ParentWindowMgr.TopMostChangedAll();
                        break;
                    case HotKeyAction.ScreenShotAction:
                        ParentWindowMgr.ScreenCutAll();
                        break;
                    default:
                        log.InfoFormat("this is an error hotkey! number is {0}" , msg.wParam.ToInt32());
                        break;
                }
            }
            if (msg.message == WM_COPYDATA)
            {
                // Restores only when minimized. ShowInTaskbar is switched back on first, because
                // minimizing to the tray in MinOrExit turns it off.
                if (MainWindow.Instance.WindowState == WindowState.Minimized)
                {
                    MainWindow.Instance.ShowInTaskbar = true;
                    ResumeMainWin();
                }
            }
        }

        /// <summary>
        /// Unregisters the hotkeys with the same handle they were registered with in
        /// MainWindow_Loaded.
        /// </summary>
        private void MainWindow_Unloaded(object sender , RoutedEventArgs e)
        {
            HotKeyHelper.UnRegisterAllHotKey(MainWindow.Instance.Handle);
        }

        // Catch the message of other applications！
        private IntPtr HotKeyHook(IntPtr hwnd , int msg , IntPtr wParam , IntPtr lParam , ref bool handled)
        {
            if (msg == WM_COPYDATA)
            {
                if (MainWindow.Instance.WindowState == WindowState.Minimized)
                {
                    MainWindow.Instance.ShowInTaskbar = true;
                    ResumeMainWin();
                }
            }
            // Returns zero without setting handled, so WPF still processes the message normally.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Shutdown sequence. The exit and sidebar events are recorded while the window can still
        /// report its sidebar state. Group and USB mirroring are cleaned up, the window is hidden,
        /// and the USB close callback runs if set. The calling thread then pauses for 2 seconds
        /// before disconnecting equipment. Plugins close on a background task that is not awaited,
        /// and the service is stopped right away.
        /// </summary>
        private void UnInit()
        {
            BehaviorData.AddEventEX("StartLetsView" , "successExit" , "1");
            BehaviorData.AddEventEX("Sidebar" , MainWindow.Instance.IsSidebarShow() ? "show" : "hide" , "1");
            GroupMirrorMgr.Instance.CleanupOnMainWindowClosing();
            SingleUsbMirrorLauncher.CleanupOnAppExit();
            MainWindow.Instance.Hide();

            DelegateHelper.OnCloseUsb?.Invoke();
            Thread.Sleep(2000);
            WXCastServiceMgr.DisConnectEquip();
            Task.Factory.StartNew(() =>
            {
                ClosePlugin();
            });
            WXCastServiceMgr.StopService();
        }
        /// <summary>
        /// Minimizes to the tray only when IsMinToTray is true and NeedExitDirect is false. In that
        /// case the window is minimized, removed from the taskbar and the close is cancelled, so
        /// the app keeps running. Any other combination runs UnInit and lets the close proceed.
        /// </summary>
        private void MinOrExit(System.ComponentModel.CancelEventArgs e)
        {
            if (AppSettings.IsMinToTray && !AppSettings.NeedExitDirect)
            {
                MainWindow.Instance.WindowState = WindowState.Minimized;
                MainWindow.Instance.ShowInTaskbar = false;
                e.Cancel = true;
            }
            else
            {
                UnInit();
            }
        }
        /// <summary>
        /// The discount window is shown on every close attempt, before the confirmation, even if
        /// the user then cancels.
        /// </summary>
        private void MainWindow_Closing(object sender , System.ComponentModel.CancelEventArgs e)
        {
            Account.ShowPurchaseDiscountWindow();
            if (AppSettings.CloseConfirm)
            {
                // Only an explicit true continues. A false or null result cancels the close.
                if (MessageBoxEx.ShowConfirm() == true)
                {
                    MinOrExit(e);
                }
                else
                {
                    e.Cancel = true;
                    return;
                }
            }
            else
            {
                MinOrExit(e);
            }
        }

        /// <summary>
        /// Runs on a background task started from UnInit, so plugin shutdown does not block the
        /// rest of the exit sequence.
        /// </summary>
        private void ClosePlugin()
        {
            PlugInfoHelper.ClosePlug();
        }

    }
}
