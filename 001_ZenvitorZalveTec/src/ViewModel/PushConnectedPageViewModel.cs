/*
 * Drives the page shown once a receiving device is connected. The constructor records the device
 * id and name and prepares the icons and a six-second timer. After a fixed 300 ms delay it opens
 * the window picker automatically. Once a window is chosen, a background task asks
 * WXCastServiceMgr to push it, shows a loading state around the blocking call, and records success
 * or a PushError. An error shows a tip that CloseTipCommand or the timer hides; StopPushCommand
 * tears the connection down and returns to the pin-code page.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.Localization;

namespace Zenvitor.ZalveTec.ViewModel
{
    class PushConnectedPageViewModel : ViewModelBase
    {
        /// <summary>
        /// PushWindowBox的Title
        /// </summary>
        private string pushTitle = null;

        public string PushTitle
        {
            get { return this.pushTitle; }
            set { this.Set(ref this.pushTitle, value); }
        }

        /// <summary>
        /// 投屏的设备名
        /// </summary>
        private string pushDestName = null;

        public string PushDestName
        {
            get { return this.pushDestName; }
            set { this.Set(ref this.pushDestName, value); }
        }

        /// <summary>
        /// 当前是否投屏成功
        /// </summary>
        private bool pushSuccess;

        public bool PushSuccess
        {
            get { return this.pushSuccess; }
            set { this.Set(ref this.pushSuccess, value); }
        }

        /// <summary>
        /// 正在投屏的窗口的预览图
        /// </summary>
        private ImageSource pushImage = null;

        public ImageSource PushImage
        {
            get { return this.pushImage; }
            set { this.Set(ref this.pushImage, value); }
        }

        /// <summary>
        /// 正在投屏的窗口名
        /// </summary>
        private string pushName = null;

        public string PushName
        {
            get { return this.pushName; }
            set { this.Set(ref this.pushName, value); }
        }

        /// <summary>
        /// 开始镜像的图片
        /// </summary>
        private ImageSource startPushImage;

        public ImageSource StartPushImage
        {
            get { return this.startPushImage; }
            set { this.Set(ref this.startPushImage, value); }
        }

        /// <summary>
        /// 开始镜像button的显示文字
        /// </summary>
        private string startPush = null;

        public string StartPush
        {
            get { return this.startPush; }
            set { this.Set(ref this.startPush, value); }
        }

        /// <summary>
        /// 开始按钮中的Icon
        /// </summary>
        private ImageSource startIcon = null;

        public ImageSource StartIcon
        {
            get { return this.startIcon; }
            set { this.Set(ref this.startIcon, value); }
        }

        /// <summary>
        /// 投屏停止按钮中的文字
        /// </summary>
        private string stopPush = null;

        public string StopPush
        {
            get { return this.stopPush; }
            set { this.Set(ref this.stopPush, value); }
        }

        /// <summary>
        /// 投屏报错时的错误提示
        /// </summary>
        private bool isPushError = false;

        public bool IsPushError
        {
            get { return this.isPushError; }
            set { this.Set(ref this.isPushError, value); }
        }

        /// <summary>
        /// 投屏报错时的错误码
        /// </summary>
        private PushError pushErrorCode = PushError.NoError;

        public PushError PushErrorCode
        {
            get { return this.pushErrorCode; }
            set { this.Set(ref this.pushErrorCode, value); }
        }

        /// <summary>
        /// 投屏报错文字
        /// </summary>
        private string errorTips = null;

        public string ErrorTips
        {
            get { return this.errorTips; }
            set { this.Set(ref this.errorTips, value); }
        }

        /// <summary>
        /// 是否正在投屏连接中
        /// </summary>
        private bool connecting;

        public bool Connecting
        {
            get { return this.connecting; }
            set { this.Set(ref this.connecting, value); }
        }

        /// <summary>
        /// 投屏报错文字图标
        /// </summary>
        private ImageSource tipIcon = null;

        public ImageSource TipIcon
        {
            get { return this.tipIcon; }
            set { this.Set(ref this.tipIcon, value); }
        }

        public RelayCommand StopPushCommand { get; set; }

        public RelayCommand ChoosePushCommand { get; set; }

        public RelayCommand CloseTipCommand { get; set; }

        /// <summary>
        /// One-shot hide timer for the error tip. A failed push starts it, and its own Tick or
        /// CloseTipCommand stops it; the constructor sets its interval to six seconds.
        /// </summary>
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();

        //已连接设备的Id
        private int deviceId;

        /// <summary>
        /// The device name is read from WXCastServiceMgr for id before deviceId is stored.
        /// DoChoosePush is started last and not awaited, so the constructor returns before the
        /// picker opens.
        /// </summary>
        public PushConnectedPageViewModel(int id)
        {
            PushDestName = WXCastServiceMgr.GetConnectDeviceInfo(id).Name;
            PushSuccess = false;
            deviceId = id;
            StartPushImage = ImageResFileHelper.GetMulianSvgImage("readyPush");
            StartIcon = ImageResFileHelper.GetMulianSvgImage("startIcon");
            TipIcon = ImageResFileHelper.GetMulianSvgImage("pushTipIcon");
            dispatcherTimer.Interval = TimeSpan.FromSeconds(6);
            dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            StopPushCommand = new RelayCommand(this.StopPushCommandImp);
            ChoosePushCommand = new RelayCommand(this.ChoosePushCommandImp);
            CloseTipCommand = new RelayCommand(this.CloseTipCommandImp);
            InitLang();

            //启动
            DoChoosePush();
        }

        /// <summary>
        /// Stays false until DoChoosePush has waited 300 ms, so ChoosePushCommand does nothing
        /// during that time. Once set to true, it is never reset in this class.
        /// </summary>
        private bool canClick;

        /// <summary>
        /// 恒定300ms等待时间后开始选屏
        /// </summary>
        public async void DoChoosePush()
        {
            // As an async void method it cannot be awaited by the constructor. After the delay,
            // Dispatcher.Invoke makes sure the flag and the modal picker run on the UI thread.
            await Task.Delay(300);
            Application.Current.Dispatcher.Invoke(() =>
            {
                canClick = true;
                ChoosePushCommandImp();
            });
        }

        protected override void ChangeLang()
        {
            base.ChangeLang();
            InitLang();
        }

        /// <summary>
        /// 关闭投屏报错文字
        /// </summary>
        private void CloseTipCommandImp()
        {
            // Stops the countdown as well as hiding the tip, so no Tick stays pending after a
            // manual close.
            dispatcherTimer.Stop();
            IsPushError = false;
        }

        /// <summary>
        /// 开始选屏，再开始投屏
        /// </summary>
        private void ChoosePushCommandImp()
        {
            //loading过程中，禁止投屏
            if (!canClick) return;
            // ShowDialog blocks until the picker closes, and GetValueOrDefault treats a null
            // result as false, in which case nothing is pushed.
            bool isOk = new Views.ChoosePushWindow() { Owner = global::ZalveTec.MainWindow.Instance }.ShowDialog().GetValueOrDefault();

            if (isOk)
            { //投屏请求
                // The push runs in a background task because PushWindow blocks until it returns a
                // PushError. SetPushOutFlag is called first, then IsConnecting marshals the
                // loading visuals to the UI thread before and after the call.
                Task.Factory.StartNew(() =>
                {
                    WXCastServiceMgr.SetPushOutFlag(deviceId);
                    IsConnecting(true);
                    PushErrorCode = WXCastServiceMgr.PushWindow(deviceId);
                    IsConnecting(false);

                    // Error and success both come from the same code: any value other than NoError
                    // shows the tip and starts the hide timer, and PushSuccess is its opposite.
                    IsPushError = PushErrorCode != PushError.NoError;
                    if (IsPushError) { dispatcherTimer.Start(); }
                    PushSuccess = PushErrorCode == PushError.NoError;
                    if (PushSuccess)
                    {
                        // Fetching the pushed window's thumbnail and name may throw. The catch
                        // then clears both instead of leaving values from an earlier push.
                        try
                        {
                            BehaviorData.AddEventEX("ShareScreenPage", "shareStatus", "1");
                            var info = WXCastServiceMgr.GetPushWindowInfo();
                            PushImage = info.ThumbSource;
                            PushName = info.Name;
                        }
                        catch (Exception)
                        {
                            PushImage = null;
                            PushName = string.Empty;
                        }
                    }
                    else
                    {
                        // A failure records two events, shareStatus 0 and shareFailed 1, where a
                        // success records shareStatus 1.
                        BehaviorData.AddEventEX("ShareScreenPage", "shareStatus", "0");
                        BehaviorData.AddEventEX("ShareScreenPage", "shareFailed", "1");
                    }
                });
            }
        }

        private void IsConnecting(bool isConnecting)
        {
            // Invoke blocks the background task until the UI has switched, so the loading label is
            // in place before PushWindow starts. Turning the state off restores the start label
            // and the readyPush image before clearing Connecting.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (isConnecting)
                {

                    Connecting = true;
                    StartPushImage = ImageResFileHelper.GetMulianSvgImage("startPush");
                    StartPush = Localization.LangEx.Get("Loading");
                }
                else
                {
                    StartPush = Localization.LangEx.Get("startMirror");
                    StartPushImage = ImageResFileHelper.GetMulianSvgImage("readyPush");
                    Connecting = false;
                }
            });
        }

        /// <summary>
        /// 关闭当前连接，回到扫码界面
        /// </summary>
        private void StopPushCommandImp()
        {
            //关闭当前连接
            var deviceInfo = WXCastServiceMgr.GetConnectDeviceInfo(deviceId);

            // Teardown happens only for a device that is still reported as connected; the
            // navigation back to the pin-code page happens either way.
            if (deviceInfo != null && deviceInfo.IsConnected)
            {
                // The extra monitor is removed and MirrorScreenEx cleared only when that flag is
                // set, and this happens before the stream is stopped.
                if (WXCastServiceMgr.MirrorScreenEx)
                {
                    WXCastLib.WXRemoveMonitor();
                    WXCastServiceMgr.MirrorScreenEx = false;
                }

                WXCastServiceMgr.preConnectedInfo.Remove(deviceId);
                // The stream is stopped by the device's ConnectedId, while preConnectedInfo is
                // keyed by this page's deviceId.
                WXCastServiceMgr.StopStream(deviceInfo.ConnectedId);
            }
            NavigationServiceHelper.NavigateToPage(FrameType.PinCode, false);
        }

        private void InitLang()
        {
            // Shared by the constructor and ChangeLang. ErrorTips holds the same refusal text for
            // every PushError value.
            PushTitle = Localization.LangEx.Get("sharingTo");
            StartPush = Localization.LangEx.Get("startMirror");
            StopPush = Localization.LangEx.Get("disconnect");
            ErrorTips = Localization.LangEx.Get("shareScreenRefusedNotify");
        }

        //实现关掉投屏报错提示
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Hides the tip at most once per start, and stopping here makes each six-second
            // countdown one-shot.
            if (IsPushError) { IsPushError = false; }
            dispatcherTimer.Stop();
        }
    }
}
