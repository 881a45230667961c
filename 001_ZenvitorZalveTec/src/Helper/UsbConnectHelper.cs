/*
 * Starts and stops an external scrcpy.exe from the application's Usb folder and reports whether it
 * is running. StartUsbConnect works on a pool task: it starts a once-per-second dispatcher timer
 * that looks for scrcpy processes and passes each result to DelegateHelper.OnUsbControlChanged. If
 * scrcpy is not already running, it launches it with "--tcpip" or "-d" depending on
 * AppSettings.UseWifiControl and waits for its output. StopUsbConnect stops the timer, then kills
 * scrcpy and the adb from the Usb folder. ClearUsbAbout kills that adb and every autoadb process.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Zenvitor.ZalveTec.Utils;
using log4net;
using System.Linq;
using Zenvitor.ZalveTec.AppClasses;

namespace Zenvitor.ZalveTec.Helper
{
    public static class UsbConnectHelper
    {
        /// <summary>
        /// Guards StartCheck so only one Tick handler is attached at a time; StopCheck resets it,
        /// so a later StartCheck starts a new timer.
        /// </summary>
        static bool IsCheckStarted = false;
        /// <summary>
        /// StartCheck replaces this initial timer with one bound to the UI dispatcher, and
        /// StopCheck stops whichever instance is current.
        /// </summary>
        private static System.Windows.Threading.DispatcherTimer processCheckTimer = new System.Windows.Threading.DispatcherTimer();
        private static ILog log = LogManager.GetLogger(typeof(UsbConnectHelper));
        /// <summary>
        /// Holds the result of the latest timer poll and is written only by the Tick handler.
        /// </summary>
        private static bool isScrcpyRunning = false;

        public static void StartCheck()
        {
            if (IsCheckStarted)
                return;
            // The timer is bound to the UI dispatcher, since StartUsbConnect calls this from a pool
            // task whose thread runs no dispatcher.
            processCheckTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background, System.Windows.Application.Current.Dispatcher);
            processCheckTimer.Interval = TimeSpan.FromSeconds(1);  // 设置检查间隔
            processCheckTimer.Tick += ProcessCheckTimer_Tick;        // 定时检查进程
            processCheckTimer.Start();
            IsCheckStarted = true;
        }

        public static void StopCheck()
        {
            // Stop on a timer that is not running does nothing, so StopCheck may run before
            // StartCheck or twice in a row.
            processCheckTimer?.Stop();
            IsCheckStarted = false;
        }

        /// <summary>
        /// Runs on the UI dispatcher thread and reports on every tick, even when the state has not
        /// changed, so the listener gets the same value repeatedly while scrcpy keeps running or
        /// stays absent.
        /// </summary>
        private static void ProcessCheckTimer_Tick(object sender, EventArgs e)
        {
            // 检查是否有指定的进程正在运行
            isScrcpyRunning = CheckIfProcessIsRunning("scrcpy");
            UpdateStatus(isScrcpyRunning); // 根据进程是否存在更新 UI
        }



        /// <summary>
        /// Process names carry no ".exe" extension, so "scrcpy" matches scrcpy.exe.
        /// </summary>
        private static bool CheckIfProcessIsRunning(string processName)
        {
            // 检查指定的进程是否在运行
            Process[] processes = Process.GetProcessesByName(processName);
            return processes.Length > 0;  // 如果找到进程，返回 true
        }

        private static void UpdateStatus(bool isRunning)
        {
            // 更新 UI 中的进程状态
            DelegateHelper.OnUsbControlChanged(isRunning);
        }

        /// <summary>
        /// Unlike the timer's check, this compares every process name with ordinal, case-sensitive
        /// equality, so a process reported as "Scrcpy" would not count here. Any enumeration error
        /// gives false.
        /// </summary>
        public static bool IsConnectedUsb()
        {
            bool isConnected = false;
            try
            {

                log.Info($"check usb about!");
                isConnected = Process.GetProcesses().Any((Process o) => o.ProcessName == "scrcpy");

            }
            catch (Exception ex)
            {
                isConnected = false;
                log.ErrorFormat("check usb error : {0}", ex.Message);
            }
            return isConnected;
        }

        public static void DisConnectUsb()
        {
            try
            {
                log.Info($"disconnect usb about!");
                // Every scrcpy process is killed wherever it was started from, while adb below is
                // killed only if it comes from the Usb folder. If any Kill throws, control jumps
                // to the catch and the adb step is skipped.
                if (UsbConnectHelper.IsConnectedUsb())
                {
                    Process[] processesByName = Process.GetProcessesByName("scrcpy");
                    if (processesByName.Length != 0)
                    {
                        foreach (Process process in processesByName)
                        {
                            process.Kill();
                        }
                    }
                }
                Process adbProcess = new Process();
                // IsAdbSelf replaces adbProcess only when it finds a matching adb, and Kill runs
                // only in that case.
                if (IsAdbSelf(ref adbProcess))
                {

                    adbProcess.Kill();

                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("disconnect usb error : {0}", ex.Message);
            }
        }

        /// <summary>
        /// Scans processes named adb (case-insensitive) and matches those whose executable path
        /// starts with BaseDirectory plus "Usb\". For example, with a base of C:\App\ the prefix is
        /// C:\App\Usb\, so C:\App\Usb\adb.exe matches and an adb installed elsewhere does not. If
        /// several match, outProcess ends up as the last one. If none match, it is left unchanged.
        /// </summary>
        public static bool IsAdbSelf(ref Process outProcess)
        {
            bool foundAdb = false;
            string adbName = "adb";
            string adbPath = AppDomain.CurrentDomain.BaseDirectory + @"Usb\";
            try
            {
                Process[] processes = Process.GetProcesses();
                foreach (Process process in processes)
                {
                    if (String.Equals(process.ProcessName, adbName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Reading MainModule can throw for processes this one may not inspect. The
                        // error is logged and the scan moves on to the next process.
                        try
                        {
                            if (process.MainModule?.FileName != null && process.MainModule.FileName.StartsWith(adbPath, StringComparison.OrdinalIgnoreCase))
                            {
                                foundAdb = true;
                                outProcess = process;
                            }
                        }
                        catch (Exception ex)
                        {
                            log.ErrorFormat($"无法访问进程 {process.ProcessName} 的主模块: {ex.Message}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("check usb error : {0}", ex.Message);
            }
            return foundAdb;
        }

        public static void StartUsbConnect()
        {
            // The caller returns at once. Waiting for scrcpy's output below blocks only this pool
            // task.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    log.Info($"start usb about!");

                 
                    // The timer starts before the running check, so status reports begin even when
                    // an existing scrcpy means no new one is launched.
                    StartCheck();
                    if (IsConnectedUsb())
                    {
                        return;
                    }

                    // Counted only when a new launch is attempted, not when scrcpy was already
                    // running.
                    BehaviorData.AddCount("start_control", 1);

                    ProcessStartInfo processInfo = new ProcessStartInfo
                    {
                        FileName = AppDomain.CurrentDomain.BaseDirectory + @"Usb\scrcpy.exe",
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true,

                    };
                    if (AppSettings.UseWifiControl)
                        processInfo.Arguments = "--tcpip";
                    else
                        processInfo.Arguments = "-d";
                    // Disposing the Process object after its output has been read only frees the
                    // handle and does not end scrcpy.
                    using (Process scrcpyProcess = new Process())
                    {
                        scrcpyProcess.StartInfo = processInfo;
                        scrcpyProcess.Start();
                        // ReadToEnd blocks this task until scrcpy closes stdout, normally on exit.
                        // stderr is read at the same time, so a full stderr pipe cannot stall it.
                        Task<string> errorRead = scrcpyProcess.StandardError.ReadToEndAsync();
                        string output = scrcpyProcess.StandardOutput.ReadToEnd();
                        // Result waits for the stderr read to finish, which happens once scrcpy
                        // closes that stream.
                        string errorOutput = errorRead.Result;

                        // 输出日志（可选）
                        if (!string.IsNullOrEmpty(output))
                        {
                            Console.WriteLine("Output:\n" + output);
                        }

                        if (!string.IsNullOrEmpty(errorOutput))
                        {
                            Console.Error.WriteLine("Error:\n" + errorOutput);
                        }
                    }


                }
                catch (Exception ex)
                {
                    log.ErrorFormat("try start usb error : {0}", ex.Message);
                }
            });
        }

        public static void StopUsbConnect()
        {
            try
            {
                log.Info($"start stop usb about!");
                // With the timer stopped first, no tick runs after the kill, so the listener is
                // not told that scrcpy has stopped.
                StopCheck();
                DisConnectUsb();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("try stop usb error : {0}", ex.Message);
            }
        }

        /// <summary>
        /// Kills only the adb under the Usb folder. Errors here go to the console instead of the
        /// log.
        /// </summary>
        public static void ClearAdb()
        {
            try
            {
                Process usbProcess = new Process();
                if (IsAdbSelf(ref usbProcess))
                {

                    usbProcess.Kill();

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("clear adb error :{0}", ex.Message);
            }
        }

        /// <summary>
        /// ClearAdb catches its own exceptions, so the autoadb kill still runs if the adb kill
        /// fails. Unlike StopUsbConnect, this leaves scrcpy and the timer untouched.
        /// </summary>
        public static void ClearUsbAbout()
        {
            try
            {
                log.Info($"start clear usb about!");
                
                ClearAdb();

                // Matches autoadb by name only, so an autoadb from any location is killed.
                Process[] processesByName = Process.GetProcessesByName("autoadb");

                if (processesByName.Length != 0)
                {
                    foreach (Process process in processesByName)
                    {
                            process.Kill();
                    }
                }
               
               
            }
            catch (Exception ex)
            {
                log.ErrorFormat("try clear usb error : {0}", ex.Message);
            }
        }




    }
}
