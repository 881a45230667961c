/*
 * Polls once a second whether the Windows service named by BonjourServiceName is running and keeps
 * the result in BonjourServiceRunning. When that value flips, a private change event notifies the
 * observers registered through the Add and Remove methods. Start subscribes OnTimerElapsed and
 * starts the timer. Each tick disables the timer, asks ServiceHelper, and stops polling once the
 * service is found running. The timer raises Elapsed on a thread-pool thread, so observers run
 * there rather than on the UI thread.
 */
using log4net;
using System;
using System.Timers;

namespace Zenvitor.ZalveTec
{
    /// <summary>
    /// Bonjour服务监控。
    /// </summary>
    public static class BonjourServiceMonitor
    {
        public const string BonjourServiceName = "Bonjour Service";

        private static ILog log = LogManager.GetLogger(typeof(BonjourServiceMonitor));

        /// <summary>
        /// The interval is 1000 milliseconds, and the timer does nothing until Start is called.
        /// </summary>
        private static Timer timer = new Timer(1000);

        /// <summary>
        /// Bonjour服务是否运行的标志。
        /// 监听<see cref="BonjourServiceRunningChanged"/>事件以检测该值的变化。
        /// 使用 <see cref="AddBonjourServiceRunningObserver(EventHandler)"/>
        /// 或 <see cref="RemoveBonjourServiceRunningObserver(EventHandler)"/>
        /// 以添加或删除事件处理。
        /// </summary>
        public static bool BonjourServiceRunning
        {
            get { return bonjourServiceRunning; }
            private set
            {
                // Only a real change raises the event, so repeated polls that return the same
                // state stay silent.
                if (bonjourServiceRunning != value)
                {
                    bonjourServiceRunning = value;
                    // The event starts with an empty handler that no caller can remove, so it is
                    // never null here.
                    BonjourServiceRunningChanged.Invoke(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Bonjour服务是否在运行状态的标志变化事件。
        /// 使用 <see cref="AddBonjourServiceRunningObserver(EventHandler)"/>
        /// 或 <see cref="RemoveBonjourServiceRunningObserver(EventHandler)"/>
        /// 以添加或删除事件处理。
        /// </summary>
        private static event EventHandler BonjourServiceRunningChanged = (b, d) => { };

        private static bool bonjourServiceRunning = false;

        /// <summary>
        /// 增加监听Bonjour服务是否在运行状态的标志事件。
        /// 使用 <see cref="RemoveBonjourServiceRunningObserver(EventHandler)"/>
        /// 移除监听。
        /// </summary>
        /// <param name="handler">Bonjour服务运行状态标志事件处理，不能为空。</param>
        public static void AddBonjourServiceRunningObserver(EventHandler handler)
        {
            // A null handler is ignored, and the removal below has no effect when the handler was
            // not yet subscribed.
            if (handler != null)
            {
                // 确保只调用一次事件
                BonjourServiceRunningChanged -= handler;
                BonjourServiceRunningChanged += handler;
            }
        }

        /// <summary>
        /// 移除Bonjour服务是否在运行状态的标志事件监听。
        /// </summary>
        /// <param name="handler">Bonjour服务运行状态标志事件处理。</param>
        public static void RemoveBonjourServiceRunningObserver(EventHandler handler)
        {
            BonjourServiceRunningChanged -= handler;
        }

        /// <summary>
        /// 开始监控。
        /// </summary>
        public static void Start()
        {
            timer.Start();
            timer.Elapsed += OnTimerElapsed;
        }

        /// <summary>
        /// 停止监控。
        /// </summary>
        public static void Stop()
        {
            timer.Elapsed -= OnTimerElapsed;
            timer.Stop();
        }

        private static bool checking = false;
        // 检查Bonjour服务运行状态；只要检查到服务在运行，就会停止检查
        private static void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Skips a tick that arrives while a previous check is still running; disabling the
            // timer during the check also keeps new ticks from piling up.
            if (checking)
                return;

            checking = true;
            timer.Enabled = false;
            try
            {
                BonjourServiceRunning = ServiceHelper.ServiceIsRunning(BonjourServiceName);
                if (BonjourServiceRunning)
                    Stop();
            }
            finally
            {
                checking = false;
                timer.Enabled = true;
            }
        }
    }
}
