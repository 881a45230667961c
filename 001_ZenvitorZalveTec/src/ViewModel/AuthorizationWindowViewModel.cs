/*
 * Drives a connection-authorization dialog. It shows the requesting device name and a localized
 * description, and counts down from 15 seconds, choosing refuse by itself when the count runs out.
 * A one-second DispatcherTimer and the timerCount field feed the countdown label. Both command
 * handlers stop the timer and report the choice through WindowResult: true for allow, false for
 * refuse. ChangeLang re-translates the texts from the stored language key.
 */
using Zenvitor.ZalveTec.Localization;
using ZalveTec;
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows.Threading;

namespace Zenvitor.ZalveTec.ViewModel
{
    internal class AuthorizationWindowViewModel : ViewModelBase
    {
        #region Property
        /// <summary>
        /// 截屏确认等待计时器
        /// </summary>
        private DispatcherTimer refuseTimer;
        /// <summary>
        /// 计时器刻度
        /// </summary>
        private int timerCount;
        /// <summary>
        /// 窗口属性
        /// </summary>
        private bool? windowResult;
        /// <summary>
        /// 窗口图标属性
        /// </summary>
        private System.Windows.Media.ImageSource windowLogo;
        /// <summary>
        /// 窗口标题属性
        /// </summary>
        private string windowTitle;
        /// <summary>
        /// 链接设备图片属性
        /// </summary>
        private System.Windows.Media.ImageSource connectImage;
        /// <summary>
        /// 连接设备名字属性
        /// </summary>
        private string connectDeviceName;
        /// <summary>
        /// 描述字符串属性
        /// </summary>
        private string describeStr;
        /// <summary>
        /// 描述字符串的语言键
        /// </summary>
        private string describeKey;
        /// <summary>
        /// 拒绝提示属性
        /// </summary>
        private string refuseStr;
        /// <summary>
        /// 允许提示属性
        /// </summary>
        private string accessStr;

        public bool? WindowResult
        {
            get { return windowResult; }
            set { Set(ref windowResult, value); }
        }

        public System.Windows.Media.ImageSource WindowLogo
        {
            get { return windowLogo; }
            set { Set(ref windowLogo, value); }
        }

        public string WindowTitle
        {
            get { return windowTitle; }
            set { Set(ref windowTitle, value); }
        }

        public System.Windows.Media.ImageSource ConnectImage
        {
            get { return connectImage; }
            set { Set(ref connectImage, value); }
        }

        public string ConnectDeviceName
        {
            get { return connectDeviceName; }
            set { Set(ref connectDeviceName, value); }
        }

        public string DescribeStr
        {
            get { return describeStr; }
            set { Set(ref describeStr, value); }
        }
        public string RefuseStr
        {
            get { return refuseStr; }
            set { Set(ref refuseStr, value); }
        }
        public string AccessStr
        {
            get { return accessStr; }
            set { Set(ref accessStr, value); }
        }

        public RelayCommand RefusedCommand { get; private set; }
        public RelayCommand AccessCommand { get; private set; }

        #endregion

        /// <summary>
        /// key is a language key for the description, kept in describeKey so ChangeLang can
        /// translate it again later; name is shown as given. The timer is created first and started
        /// last, so the first tick comes about one second after construction, once the commands
        /// exist.
        /// </summary>
        public AuthorizationWindowViewModel(string key, string name)
        {
            refuseTimer = new DispatcherTimer();
            refuseTimer.Interval = TimeSpan.FromSeconds(1);
            refuseTimer.Tick += RefuseTimer_Tick;

            timerCount = 0;

            WindowLogo = ImageResFileHelper.GetMulianSvgImage("logo");
            ConnectImage = ImageResFileHelper.GetMulianSvgImage("author");

            describeKey = key;
            DescribeStr = LangEx.Get(key);
            ConnectDeviceName = name;
            // With timerCount at 0, the refuse label starts at 15s.
            RefuseStr = LangEx.Get("Refuse") + $"({ 15 - timerCount}s)";
            AccessStr = LangEx.Get("Allow");
            ChangeLang();
            RefusedCommand = new RelayCommand(RefusedCommandImp);
            AccessCommand = new RelayCommand(AccessCommandImp);
            refuseTimer.Start();
        }

        #region 公共方法
        /// <summary>
        /// 多语言属性
        /// </summary>
        protected override void ChangeLang()
        {
            base.ChangeLang();

            // RefuseStr is not rebuilt here; its translated prefix changes on the next timer tick.
            AccessStr = LangEx.Get("Allow");
            DescribeStr = LangEx.Get(describeKey);
            WindowTitle = App.Name;
        }
        #endregion

        /// <summary>
        /// Each tick adds one second and rewrites the refuse label as 15 minus the count. After
        /// tick 1 it reads 14s. On tick 15 the count reaches 15, refuse fires and stops the timer,
        /// and the label is set to 0s.
        /// </summary>
        private void RefuseTimer_Tick(object sender, EventArgs e)
        {
            timerCount++;
            if (timerCount >= 15)
            {
                RefusedCommandImp();
            }
            RefuseStr = LangEx.Get("Refuse") + $"({ 15 - timerCount}s)";
        }

        //允许操作
        private void AccessCommandImp()
        {
            // Stopping the timer first keeps a later tick from overwriting an allow with an
            // automatic refuse.
            refuseTimer.Stop();
            WindowResult = true;
        }

        //拒绝操作
        private void RefusedCommandImp()
        {
            // Also reached from the timer; stopping here ends the countdown, so refuse is not
            // fired again on later ticks.
            refuseTimer.Stop();
            WindowResult = false;
        }
    }
}
