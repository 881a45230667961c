/*
 * Drives the USB control page and keeps its two mirroring modes apart: single-device projection
 * through SingleUsbMirrorLauncher and group control through a ControlCenter window. Whether a mode
 * is busy is read from which windows are visible, and RefreshModeButtonsState turns that into the
 * enabled state of both buttons after each click, start or stop. For accounts that are not
 * activated, a projection start opens a TrialControlWindow countdown, and its timeout or manual
 * close force-stops the mode that started it. A session id, bumped on every countdown start and
 * stop, makes callbacks from an old countdown do nothing.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using Zenvitor.ZalveTec.Localization;
using Zenvitor.ZalveTec.Utils;
using Zenvitor.ZalveTec.GroupControl;
using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.Views;

namespace Zenvitor.ZalveTec.ViewModel
{
    /// <summary>
    /// 连接-引导连接界面的VM
    /// </summary>
    public class UsbPageViewModel : ViewModelBase
    {
        log4net.ILog log = log4net.LogManager.GetLogger(typeof(UsbPageViewModel));

        /// <summary>
        /// Records which mode the running trial countdown belongs to; None means no countdown is
        /// running.
        /// </summary>
        private enum UsbTrialMode
        {
            None = 0,
            Single = 1,
            Group = 2
        }

        private TrialControlWindow trial;
        private UsbTrialMode _trialMode = UsbTrialMode.None;
        /// <summary>
        /// Bumped by each countdown start and each stop; the handlers capture the value current at
        /// start and drop out once it has moved on.
        /// </summary>
        private int _trialSessionId = 0;

        /// <summary>
        /// Static, so every instance of this page shares one group-control window, and the static
        /// IsGroupControlModeActive can read it.
        /// </summary>
        private static ControlCenter _controlCenter;

        #region 属性

        private string plugName;
        public string PlugName
        {
            get { return plugName; }
            set { Set(ref plugName, value); }
        }

        private string title;
        public string Title
        {
            get { return title; }
            set { Set(ref title, value); }
        }

        private string describe;
        public string Describe
        {
            get { return describe; }
            set { Set(ref describe, value); }
        }

        private string useDescribe;
        public string UseDescribe
        {
            get { return useDescribe; }
            set { Set(ref useDescribe, value); }
        }

        private string howToControlHyper;
        public string HowToControlHyper
        {
            get { return howToControlHyper; }
            set { Set(ref howToControlHyper, value); }
        }

        private ImageSource funcImage1;

        public ImageSource FuncImage1
        {
            get { return funcImage1; }
            set { Set(ref funcImage1, value); }
        }

        private bool wifiControl;

        public bool WifiControl
        {
            get { return wifiControl; }
            set
            {
                Set(ref wifiControl, value);
                // Each set writes straight through to AppSettings; the constructor assigns the
                // field instead, so loading the saved value does not write it back.
                AppSettings.UseWifiControl = WifiControl;
            }
        }

        private string buttonStr;

        public string ButtonStr
        {
            get { return buttonStr; }
            set { Set(ref buttonStr, value); }
        }

        /// <summary>
        /// Starts true and is recomputed together with CanClickGroupBtn; StartPlugCommandImp clears
        /// both early so repeated clicks are rejected.
        /// </summary>
        private bool canClickBtn = true;
        public bool CanClickBtn
        {
            get { return canClickBtn; }
            set { Set(ref canClickBtn, value); }
        }

        private string groupControlStr;

        public string GroupControlStr
        {
            get { return groupControlStr; }
            set { Set(ref groupControlStr, value); }
        }


        private bool canClickGroupBtn = true;
        public bool CanClickGroupBtn
        {
            get { return canClickGroupBtn; }
            set { Set(ref canClickGroupBtn, value); }
        }

        #endregion

        #region 命令

        public RelayCommand StartPlugCommand { get; set; }   //USB投屏命令

        public RelayCommand ControlCommand { get; set; }        //USB调试帮助命令
        public RelayCommand GroupControlCommand { get; set; }   //打开群控命令

        #endregion

        public UsbPageViewModel()
        {
            // Runs before the commands and images are set, so ButtonStr and GroupControlStr are
            // written here and then again just below.
            ChangeLang();

            StartPlugCommand = new RelayCommand(StartPlugCommandImp, false);
            ControlCommand = new RelayCommand(ControlCommandImp, false);
            GroupControlCommand = new RelayCommand(GroupControlCommandImp, false);

            FuncImage1 = ImageResFileHelper.GetPngImage("usbControlImage", true);
            wifiControl = AppSettings.UseWifiControl;
            ButtonStr = LangEx.Get("startControlButton");
            GroupControlStr = LangEx.Get("groupCpntrolStr");

            // These subscriptions feed the button-state and trial-countdown logic below.
            DelegateHelper.OnUsbControlChanged += UsbControlChanged;
            DelegateHelper.OnCloseUsb += CloseUsb;
            Account.PassportActivatedStatusChanged += Account_PassportActivatedStatusChanged;

            SingleUsbMirrorLauncher.ProjectionStarted += OnSingleProjectionStarted;
            SingleUsbMirrorLauncher.ProjectionStopped += OnSingleProjectionStopped;

            GroupMirrorMgr.Instance.FirstProjectionStarted += OnGroupFirstProjectionStarted;
            GroupMirrorMgr.Instance.AllProjectionsStopped += OnGroupProjectionsStopped;

            // Covers a mirroring window that is already visible when the page is built, disabling
            // both buttons at once.
            RefreshModeButtonsState();
        }

        private void CloseUsb()
        {
            StopTrialCountdown();
        }

        /// <summary>
        /// Activation mid-trial closes the countdown; OnTrialTimeout also rechecks IsActived, so a
        /// timeout that is already queued cannot stop mirroring afterwards.
        /// </summary>
        private void Account_PassportActivatedStatusChanged()
        {
            if (Account.IsActived)
            {
                StopTrialCountdown();
            }
        }

        private void UsbControlChanged(bool isRunning)
        {
            // Invoke blocks the raiser until the caption is set on the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ButtonStr = isRunning ? LangEx.Get("openUSBDebuggingButton") : LangEx.Get("startControlButton");
            });
        }


        /// <summary>
        /// 群控界面的判断逻辑，汇总在这个方法中
        /// </summary>
        private void GroupControlCommandImp()
        {
            BehaviorData.AddCount("Click_groupControl", 1);

            // Runs synchronously on the UI thread; the authorization dialog below is modal and
            // blocks here until it closes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!EnsureGroupControlAuthorization())
                {
                    return;
                }

                // Refreshed first so the buttons agree with the windows now visible before the
                // single-mode check runs.
                RefreshModeButtonsState();
                if (IsSingleMirrorModeActive())
                {
                    MessageBoxEx.Show(Controls.MessageBoxDiaolog.EnumMessageIcon.Warning,
                        LangEx.Get("usbControlBusyBySingle"), null, LangEx.Get("ConfirmButton"));
                    return;
                }

                //群控界面不存在时创建
                if (_controlCenter == null || !_controlCenter.IsLoaded)
                {
                    // Reached when there is no tracked window or it is not loaded, so a closed
                    // window is replaced rather than shown again.
                    _controlCenter = new ControlCenter();
                    _controlCenter.Closed += (s, e) =>
                    {
                        // 避免旧窗口关闭事件覆盖新窗口
                        if (s == _controlCenter)
                        {
                            _controlCenter = null;
                        }
                        // Runs for both old and new windows so the buttons re-enable once group
                        // control closes.
                        RefreshModeButtonsState();
                    };
                }
                _controlCenter.Show();
                // Show followed by Activate also brings an already open window to the front.
                _controlCenter.Activate();
                RefreshModeButtonsState();
            });
        }

        private bool EnsureGroupControlAuthorization()
        {
            if (AppSettings.GroupControlAuthorized)
            {
                return true;
            }

            GroupControlAuthorizationWindow window = new GroupControlAuthorizationWindow();
            // The owner is the active window, else the main window; with no Application both are
            // null and the dialog opens without an owner.
            Window owner = System.Windows.Application.Current?.Windows
                .OfType<Window>()
                .FirstOrDefault(w => w.IsActive) ?? System.Windows.Application.Current?.MainWindow;
            if (owner != null)
            {
                window.Owner = owner;
            }

            // Needs both a true dialog result and IsAgreed: closing with true while IsAgreed is
            // false still returns false and saves nothing.
            bool confirmed = window.ShowDialog() == true && window.IsAgreed;
            if (confirmed)
            {
                // Saved to config, so later clicks return early at the check above and skip the
                // dialog.
                AppSettings.GroupControlAuthorized = true;
                AppSettings.SaveConfig();
                BehaviorData.AddCount("Confirm_groupControlAuthorization", 1);
            }
            return confirmed;
        }


        /// <summary>
        /// 打开USB调试引导界面
        /// </summary>
        private void ControlCommandImp()
        {
            BehaviorData.AddCount("click_usbDebugginghelp", 1);
            GuideUsbConnect dialog = new GuideUsbConnect();
            // Only a true result from the guide goes on to single mirroring; cancelling or closing
            // does nothing.
            if (dialog.ShowDialog() == true)
            {
                StartPlugCommandImp();
            }
        }

        /// <summary>
        /// USB单投的判断逻辑，汇总在这个方法中
        /// </summary>
        private void StartPlugCommandImp()
        {
            if (!CanClickBtn)
            {
                return;
            }
            if (Application.Current == null)
            {
                return;
            }
            // Both buttons are disabled before the work is queued, and they stay off until
            // RefreshModeButtonsState runs in the group-busy branch or in finally.
            CanClickBtn = false;
            CanClickGroupBtn = false;

            // An async lambda cast to Action runs as async void, so the try/catch inside is what
            // stops connection errors from escaping; only the message is logged.
            Application.Current.Dispatcher.BeginInvoke((Action)(async () =>
            {
                // 群控进行中时，禁止再发起单投
                if (IsGroupControlModeActive())
                {
                    RefreshModeButtonsState();
                    MessageBoxEx.Show(Controls.MessageBoxDiaolog.EnumMessageIcon.Warning,
                        LangEx.Get("usbControlBusyByGroup"), null, LangEx.Get("ConfirmButton"));
                    return;
                }

                try
                {
                    await SingleUsbMirrorLauncher.ConnectFirstUsbAsync();
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                }
                finally
                {
                    // Recomputed from visible windows: if the connection failed and no
                    // ControlWindow appeared, both buttons come back on.
                    RefreshModeButtonsState();
                }
            }));
        }

        /// <summary>
        /// 刷新按钮状态
        /// </summary>
        private void RefreshModeButtonsState()
        {
            // One flag gates both buttons: any visible ControlWindow or ControlCenter disables
            // both, so neither mode can start while the other runs, and with neither visible both
            // are enabled.
            bool modeBusy = IsSingleMirrorModeActive() || IsGroupControlModeActive();
            CanClickBtn = !modeBusy;
            CanClickGroupBtn = !modeBusy;
        }

        private void OnSingleProjectionStarted()
        {
            // BeginInvoke queues the work on the UI thread without blocking the raiser; with no
            // Application nothing is queued.
            Application.Current?.Dispatcher.BeginInvoke((Action)(() =>
            {
                RefreshModeButtonsState();
                StartTrialCountdownIfNeeded(UsbTrialMode.Single);
            }));
        }

        private void OnSingleProjectionStopped()
        {
            Application.Current?.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Stops only a countdown that belongs to single mode, so a group trial survives a
                // single-projection stop.
                StopTrialCountdownIfMode(UsbTrialMode.Single);
                RefreshModeButtonsState();
            }));
        }

        private void OnGroupFirstProjectionStarted()
        {
            Application.Current?.Dispatcher.BeginInvoke((Action)(() =>
            {
                RefreshModeButtonsState();
                StartTrialCountdownIfNeeded(UsbTrialMode.Group);
            }));
        }

        private void OnGroupProjectionsStopped()
        {
            Application.Current?.Dispatcher.BeginInvoke((Action)(() =>
            {
                StopTrialCountdownIfMode(UsbTrialMode.Group);
                RefreshModeButtonsState();
            }));
        }

        private void StartTrialCountdownIfNeeded(UsbTrialMode mode)
        {
            // Activated accounts get no countdown.
            if (Account.IsActived)
            {
                return;
            }

            // A repeat start in the same mode while its window shows keeps the running countdown
            // instead of restarting the clock.
            if (_trialMode == mode && trial != null && trial.IsVisible)
            {
                return;
            }

            // Closing the previous window here also bumps the session id, so that window's Closed
            // handler finds a stale id and does nothing.
            StopTrialCountdown();

            _trialMode = mode;
            // Both handlers capture this value: if the id was 2 on entry, the stop above makes it
            // 3 and this session is 4; any later stop moves it to 5.
            int sessionId = ++_trialSessionId;

            BehaviorData.AddCount("expose_controlSuccess", 1);

            trial = new TrialControlWindow();
            trial.TimeoutReached += () =>
            {
                OnTrialTimeout(mode, sessionId);
            };
            trial.Closed += (s, e) =>
            {
                // A Closed event from a window that has already been replaced must not clear the
                // newer reference.
                if (s == trial)
                {
                    trial = null;
                }
                // Closing the window by hand ends mirroring as the timeout does; a stopped
                // session's id is stale by then, so its close is ignored.
                OnTrialTimeout(mode, sessionId);
            };
            trial.Show();
        }

        private void OnTrialTimeout(UsbTrialMode mode, int sessionId)
        {
            // Queued, so the checks below read the state at the time the work runs, not the time
            // it was raised.
            Application.Current?.Dispatcher.BeginInvoke((Action)(() =>
            {
                // 若在判定前已登录成功，直接忽略
                if (Account.IsActived)
                {
                    return;
                }

                // 会话/模式变化时不再处理（避免旧倒计时误触发）
                if (sessionId != _trialSessionId)
                {
                    return;
                }
                if (_trialMode != mode)
                {
                    return;
                }

                // Force-stops only the mode that started this countdown.
                if (mode == UsbTrialMode.Single)
                {
                    SingleUsbMirrorLauncher.ForceStopByTrialTimeout();
                }
                else if (mode == UsbTrialMode.Group)
                {
                    GroupMirrorMgr.Instance.ForceStopAndCloseByTrialTimeout();
                }

                // This bumps the id again, so the Closed event raised by closing the window here
                // queues another OnTrialTimeout, which drops out at the id check.
                StopTrialCountdown();
                RefreshModeButtonsState();
            }));
        }

        private void StopTrialCountdownIfMode(UsbTrialMode mode)
        {
            if (_trialMode == mode)
            {
                StopTrialCountdown();
            }
        }

        /// <summary>
        /// Ends the countdown whether or not a window exists: the id bump invalidates every pending
        /// callback, and the mode returns to None. Errors from Close are ignored, and the reference
        /// is cleared either way.
        /// </summary>
        private void StopTrialCountdown()
        {
            _trialSessionId++;
            _trialMode = UsbTrialMode.None;

            if (trial != null)
            {
                try
                {
                    trial.Close();
                }
                catch
                {
                }
                trial = null;
            }
        }

        private bool IsSingleMirrorModeActive()
        {
            // Single mode counts as active while any ControlWindow is visible; with no Application
            // the comparison with true gives false.
            return Application.Current?.Windows?.OfType<ControlWindow>().Any(w => w.IsVisible) == true;
        }

        private static bool IsGroupControlModeActive()
        {
            // Checks the tracked window first, then any ControlCenter open elsewhere in the
            // application.
            if (_controlCenter != null && _controlCenter.IsVisible)
            {
                return true;
            }

            return Application.Current?.Windows?.OfType<ControlCenter>().Any(w => w.IsVisible) == true;
        }

        protected override void ChangeLang()
        {
            base.ChangeLang();
            // Split as on the remote page: empty pieces are dropped, the first piece becomes
            // PlugName and the second becomes Title, or Title is empty when there is only one.
            String[] parts = LangEx.Get("usbDebuggingTips").Split(new char[] { '#' }).Where(o => !string.IsNullOrEmpty(o)).ToArray();
            if (parts.Length > 1)
            {
                PlugName = parts[0];
                Title = parts[1];
            }
            else
            {
                PlugName = parts[0];
                Title = String.Empty;
            }
            Describe = LangEx.Get("easyAndroidControlFromPC");
            UseDescribe = LangEx.Get("connectAndroidViaUSB");
            HowToControlHyper = LangEx.Get("howToEnableUSBDebugging");

            // The caption reflects whether a ControlWindow is visible at the moment the language
            // changes.
            ButtonStr = IsSingleMirrorModeActive() ? LangEx.Get("openUSBDebuggingButton") : LangEx.Get("startControlButton");
            GroupControlStr = LangEx.Get("groupCpntrolStr");
        }
    }
}
