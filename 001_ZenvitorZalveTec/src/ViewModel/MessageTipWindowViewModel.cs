/*
 * Backs a tip window about an abnormal Bonjour service that offers to ignore it or contact
 * customer service, and it closes itself after 15 seconds. A DispatcherTimer ticks once a second,
 * counting up and rewriting the ignore label with the seconds left. At 15 ticks it takes the
 * ignore path. Both ignore and contact stop the timer and raise RequestClose; contact first opens
 * the contact page through Urls.
 */
using System;
using System.Windows.Media;
using GalaSoft.MvvmLight.Command;
using ZalveTec;
using Zenvitor.ZalveTec.Localization;
using System.Windows.Threading;

namespace Zenvitor.ZalveTec.ViewModel
{
    internal class MessageTipWindowViewModel : ViewModelBase
    {
        private DispatcherTimer refuseTimer;
        /// <summary>
        /// Counts the seconds since the timer started; the ignore label shows 15 minus this value.
        /// </summary>
        private int timerCount;

        private ImageSource windowLogo;
        public ImageSource WindowLogo
        {
            get { return windowLogo; }
            set { Set<ImageSource>(ref windowLogo, value, "WindowLogo"); }
        }

        private string windowTitle;
        public string WindowTitle
        {
            get { return windowTitle; }
            set { Set<string>(ref windowTitle, value, "WindowTitle"); }
        }

        private string describeStr;
        public string DescribeStr
        {
            get { return describeStr; }
            set { Set<string>(ref describeStr, value, "DescribeStr"); }
        }

        private string refuseStr;
        public string RefuseStr
        {
            get { return refuseStr; }
            set { Set<string>(ref refuseStr, value, "RefuseStr"); }
        }

        private string accessStr;
        public string AccessStr
        {
            get { return accessStr; }
            set { Set<string>(ref accessStr, value, "AccessStr"); }
        }

        public RelayCommand RefusedCommand { get; private set; }
        public RelayCommand AccessCommand { get; private set; }

        /// <summary>
        /// A public delegate field, not an event; whoever assigns it is called when either command
        /// asks the window to close.
        /// </summary>
        public EventHandler RequestClose;

        public MessageTipWindowViewModel()
        {
            refuseTimer = new DispatcherTimer();
            refuseTimer.Interval = TimeSpan.FromSeconds(1);
            refuseTimer.Tick += RefuseTimer_Tick;
            timerCount = 0;

            WindowLogo = ImageResFileHelper.GetMulianSvgImage("helpIconRed");
            // Called here to set the title and contact text; the description and the ignore label
            // are set just after.
            ChangeLang();

            DescribeStr = LangEx.Get("bonjourServiceAbnormal");
            // Shows 15s at the start, because timerCount is 0.
            RefuseStr = LangEx.Get("ignore") + string.Format("({0}s)", 15 - timerCount);
            AccessStr = LangEx.Get("contactCustomerService");

            RefusedCommand = new RelayCommand(RefusedCommandImp);
            AccessCommand = new RelayCommand(AccessCommandImp);

            //启动关闭弹窗<<15s>>定时器
            refuseTimer.Start();
        }

        protected virtual void OnRequestClose()
        {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// RefuseStr and DescribeStr are not refreshed here. RefuseStr is rebuilt on the next tick.
        /// </summary>
        protected override void ChangeLang()
        {
            base.ChangeLang();
            AccessStr = LangEx.Get("contactCustomerService");
            WindowTitle = App.Name;
        }

        private void RefuseTimer_Tick(object sender, EventArgs e)
        {
            timerCount += 1;
            // For example, on the fifteenth tick timerCount is 15, so the timer stops and
            // RequestClose fires; the label line below still runs and shows 0s.
            if (timerCount >= 15)
            {
                RefusedCommandImp();
            }
            RefuseStr = LangEx.Get("ignore") + string.Format("({0}s)", 15 - timerCount);
        }

        /// <summary>
        /// 立即联系:打开联系页面后关闭
        /// </summary>
        private void AccessCommandImp()
        {
            //关闭弹窗<<15s>>定时器
            refuseTimer.Stop();

            // The timer is stopped before this, so no later tick can raise RequestClose again.
            Urls.OpenContactUsHelp();
            OnRequestClose();
        }

        /// <summary>
        /// 忽略
        /// </summary>
        private void RefusedCommandImp()
        {
            //关闭弹窗<<15s>>定时器
            refuseTimer.Stop();
            OnRequestClose();
        }
    }
}
