using Zenvitor.ZalveTec;
using Zenvitor.CommUtilities.Native;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace ZalveTec
{
    /// <summary>
    /// Starts the program: logging, settings, language, account and add-on data, then the main
    /// window. Only one copy runs; a second launch brings the first copy forward and ends.
    /// </summary>
    public partial class App : Application
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(App));
        private const int WM_COPYDATA = 0x004A;
        private const string SingleInstanceName = "Zenvitor.ZalveTec.SingleInstance";

        /// <summary>
        /// Held for the life of the process; its owner is the running copy.
        /// </summary>
        private static Mutex singleInstance;

        /// <summary>
        /// Handed to the new copy by the tray's Restart.
        /// </summary>
        public const string RestartArgument = "/restart";

        private static readonly Version AppVersion = Assembly.GetExecutingAssembly().GetName().Version;

        public static string Name
        {
            get { return "ZalveTec"; }
        }

        public static string ShowVersion
        {
            get { return "V" + AppVersion.ToString(3); }
        }

        /// <summary>
        /// Major.minor, e.g. "1.0". Usage statistics write it unquoted into JSON, so it must read
        /// as a number.
        /// </summary>
        public static string ShortVersion
        {
            get { return AppVersion.Major + "." + AppVersion.Minor; }
        }

        /// <summary>
        /// The date the program file was built.
        /// </summary>
        public static string BuildTime
        {
            get { return File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).ToString("yyyy-MM-dd"); }
        }

        public static string Copyright
        {
            get { return "Copyright © " + File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).Year + " " + Name; }
        }

        public static CommProductInfo ProductInfo
        {
            get { return CommNative.CommProductInfo; }
        }

        public static CommAppNativeInfo GetCommAppNativeInfo()
        {
            return new CommAppNativeInfo();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            InitLog();
            log.InfoFormat("{0} {1} starting", Name, ShowVersion);

            if (!TakeSingleInstance(Array.IndexOf(e.Args, RestartArgument) >= 0))
            {
                Shutdown();
                return;
            }

            Account.Initialize();
            PlugInfoHelper.InitialData();

            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        /// <summary>
        /// Log files go to the log folder of the user data folder, which feedback attaches.
        /// </summary>
        private static void InitLog()
        {
            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            layout.ActivateOptions();
            var appender = new RollingFileAppender
            {
                File = Path.Combine(AppSettings.UserAppDataPath, "log", "ZalveTec.log"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaximumFileSize = "5MB",
                MaxSizeRollBackups = 3,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()), appender);
        }

        /// <summary>
        /// True when this is the only copy. Otherwise the running copy's main window, found through
        /// the handle it stored, gets WM_COPYDATA, which restores it, and false is returned. A copy
        /// whose window is hidden is shutting down, so this one waits for it to end and then runs;
        /// a restart from the tray waits for the old copy to end whether its window shows or not.
        /// </summary>
        private static bool TakeSingleInstance(bool restarting)
        {
            bool createdNew;
            singleInstance = new Mutex(true, SingleInstanceName, out createdNew);
            if (createdNew)
            {
                return true;
            }

            IntPtr hwnd = AppSettings.ReadMainWindowHandle();
            if (!restarting && IsWindowVisible(hwnd))
            {
                var data = new COPYDATASTRUCT();
                SendMessage(hwnd, WM_COPYDATA, IntPtr.Zero, ref data);
                log.Info("another copy is running, brought it forward");
                return false;
            }

            try
            {
                return singleInstance.WaitOne(restarting ? Timeout.InfiniteTimeSpan : TimeSpan.FromSeconds(10));
            }
            catch (AbandonedMutexException)
            {
                return true;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);
    }
}
