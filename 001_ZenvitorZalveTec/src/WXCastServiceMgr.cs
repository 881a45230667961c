/*
 * Connects the WPF app to the native casting library in WXCastLib and turns its callbacks into
 * shared app state. StartService installs and starts a required system service if it is missing,
 * registers managed callbacks, initialises the native side, and then pushes saved settings into
 * native config. After that, native callbacks keep the static collections current.
 * OnDeviceListChanged fills DeviceInfos and ConnectedDeviceInfos, OnConnected and OnDisconnected
 * change connection state and open or close session entries, and OnFirstVideoFrame creates the
 * render window. PushWindow pairs a per-device semaphore and error slot with OnConnected, so an
 * asynchronous cast becomes a call that waits for its result. Config calls reach native code only
 * once StartService has set AppSettings.CanSetConfig.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using Zenvitor.ZalveTec.Helper;
using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.Models;
using Zenvitor.ZalveTec.Utils;
using Zenvitor.ZalveTec.ViewModel;
using Zenvitor.ZalveTec.Views;
using Zenvitor.ZalveTec.Views.PhoneWindows;
using Application = System.Windows.Application;
using Zenvitor.CommUtilities.Native;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Threading;
using Zenvitor.ZalveTec.Localization;

namespace Zenvitor.ZalveTec
{
    public static class WXCastServiceMgr
    {
        /// <summary>
        /// Config key names sent to WXConfigSet as UTF-8 bytes. SetConfig and SetPreviewQuality are
        /// the callers shown here.
        /// </summary>
        public const string VideoQualityStr = "VideoQuality";
        public const string AudioDeviceStr = "AudioDevice";
        public const string AllowControl = "AllowControl";
        public const string CursorVisibility = "CursorVisibility";
        public const string FPSIntStr = "FPSInt";
        public const string VBitrateStr = "VBitrate";
        public const string PreviewQuality = "PreviewQuality";
        public const string EnableVirtualMonitor = "EnableVirtualMonitor";

        /// <summary>
        /// DeviceInfos gains an entry for every device id reported by OnDeviceListChanged, and
        /// entries are updated in place, never removed here. It also carries the connection state
        /// (IsConnected, ConnectedId, IsPushOut). ConnectedDeviceInfos is replaced with a new
        /// collection on every list change and leaves out type 5 devices.
        /// </summary>
        public static ObservableCollection<DeviceInfo> DeviceInfos = new ObservableCollection<DeviceInfo>();
        public static ObservableCollection<DeviceInfo> ConnectedDeviceInfos = new ObservableCollection<DeviceInfo>();
        /// <summary>
        /// StartService replaces ParentWindowInfos with the list loaded from LatestMirrorListPath,
        /// and SaveLatestMirrorDevice writes it back.
        /// </summary>
        public static ObservableCollection<ParentWindowInfo> ParentWindowInfos = new ObservableCollection<ParentWindowInfo>();
        public static ObservableCollection<PushWindowInfo> PushWindowInfos = new ObservableCollection<PushWindowInfo>();
        /// <summary>
        /// Maps a device id to a flag. GetConnectId returns the first id whose flag is true, and
        /// OnDisconnected drops the device's entry.
        /// </summary>
        public static Dictionary<int, bool> preConnectedInfo = new Dictionary<int, bool>();
        /// <summary>
        /// When a pushed-out session disconnects while this is true, OnDisconnected removes the
        /// virtual monitor and resets the flag.
        /// </summary>
        public static bool MirrorScreenEx = false;

        /// <summary>
        /// Both maps are keyed by device id. PushWindow fills them before casting, and OnConnected
        /// completes them when the pushed-out device connects.
        /// </summary>
        private static Dictionary<int, Semaphore> pushPairs = new Dictionary<int, Semaphore>();
        private static Dictionary<int, PushError> pushErrorPairs = new Dictionary<int, PushError>();

        /// <summary>
        /// Both history files live in the user's app data folder and are written with
        /// BinaryFormatter by SaveSerializableFile.
        /// </summary>
        private static readonly string DeviceHistoryListPath = Path.Combine(AppSettings.UserAppDataDir, "history.dat");
        public static readonly string LatestMirrorListPath = Path.Combine(AppSettings.UserAppDataDir, "mirrored.dat");

        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(WXCastServiceMgr));
        /// <summary>
        /// Installer packages shipped next to the executable. StartService picks the x64 or x86 one
        /// by operating system bitness.
        /// </summary>
        private static readonly string innerBonjourInstallFilex86 = Path.Combine(System.Windows.Forms.Application.StartupPath, @"Bonjour.msi");
        private static readonly string innerBonjourInstallFilex64 = Path.Combine(System.Windows.Forms.Application.StartupPath, @"Bonjour64.msi");

        #region callback instance

        /// <summary>
        /// Keeping these delegates in static fields keeps them reachable for the whole process. The
        /// function pointers handed to native code through WXCastSetCallback therefore stay valid.
        /// </summary>
        private static WXCastOnConnected OnConnectedCallback = OnConnected;
        private static WXCastOnDisconnected OnDisconnectedCallback = OnDisconnected;
        private static WXCastOnDeviceListChanged OnDeviceListChangedCallback = OnDeviceListChanged;
        private static WXCastOnFirstVideoFrame OnFirstVideoFrameCallback = OnFirstVideoFrame;
        private static WXCastOnLogCallback OnLogCallback = OnLog;
        private static WXCastOnCaptureWindowState OnCaptureWindowStateCallback = OnCaptureWindowState;

        #endregion

        /// <summary>
        /// Holds the return value of WXCastInit. StartServiceResult receives the same value from
        /// the background startup task once initialisation has run.
        /// </summary>
        public static int StartServiceStatus;
        public static Action<int> StartServiceResult;

        public static Action WindowChanged;

        /// <summary>
        /// Casts to a device and blocks the calling thread for at most 5000 ms. Each call replaces
        /// the device's semaphore with a new one (count 0, max 1) and resets its error slot to
        /// TimeOut. OnConnected sets NoError and releases the semaphore, but only for a device
        /// whose IsPushOut is set, so SetPushOutFlag for the same id must come first. If no release
        /// comes in time, WaitOne gives up and TimeOut is returned.
        /// </summary>
        public static PushError PushWindow(int id)
        {
            Semaphore semaphore = new Semaphore(0, 1);
            if (!pushPairs.ContainsKey(id))
            {
                pushPairs.Add(id, semaphore);
            }
            else
            {
                pushPairs[id] = semaphore;
            }

            if (!pushErrorPairs.ContainsKey(id))
            {
                pushErrorPairs.Add(id, PushError.TimeOut);
            }
            else
            {
                pushErrorPairs[id] = PushError.TimeOut;
            }

            // The semaphore and error slot are registered before PushStream starts the cast, so a
            // connect callback that arrives quickly still finds them.
            PushStream(id);
            semaphore.WaitOne(5000);
            return pushErrorPairs[id];
        }

        //connectedid 和 type 没有关系
        public static void SetPreviewQuality(int mode, int type = 5, int connectedid = 0)
        {
            // Type 5 sets the global PreviewQuality config key. Any other type sends the mode to
            // one sender connection through WXSetSenderQuality. Both branches do nothing until
            // startup has set CanSetConfig, but the log line is written either way.
            if (type == 5)
            {
                if (AppSettings.CanSetConfig)
                {
                    WXConfigSet(PreviewQuality, mode);
                }
            }
            else
            {
                if (AppSettings.CanSetConfig)
                {
                    WXCastLib.WXSetSenderQuality(connectedid, mode);
                }
            }
            
            log.InfoFormat("set senderquality mode is {0},type is {1}", mode, type);
        }

        /// <summary>
        /// First throws when no entry has a true value, including when the dictionary is empty. The
        /// catch turns that into 0, the same value OnDisconnected stores as a cleared ConnectedId.
        /// </summary>
        public static int GetConnectId()
        {
            try
            {
                var key = preConnectedInfo.First(o => o.Value);
                return key.Key;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static void SaveDeviceHistory()
        {
            SaveSerializableFile(ConnectedDeviceInfos, DeviceHistoryListPath);
        }

        public static void SaveLatestMirrorDevice()
        {
            SaveSerializableFile(ParentWindowInfos, LatestMirrorListPath);
        }

        /// <summary>
        /// FileMode.Create truncates any existing file, so each save replaces the whole list. The
        /// element type must be serializable for BinaryFormatter. Any failure is logged and the
        /// call returns normally.
        /// </summary>
        public static void SaveSerializableFile<T>(ObservableCollection<T> collection, string path)
        {
            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                Stream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
                bf.Serialize(fs, collection);
                fs.Close();
            }
            catch (Exception e)
            {
                log.ErrorFormat("save device history error : {0}", e.Message);
            }
        }

        /// <summary>
        /// Builds the callback table and loads the last mirror list on the calling thread, then
        /// does the rest on a background task and returns at once. Callers learn the outcome
        /// through StartServiceResult or StartServiceStatus.
        /// </summary>
        public static void StartService()
        {
            WXCastCallback callback = new WXCastCallback();
            callback.onConnected = OnConnectedCallback;
            callback.onDisconnected = OnDisconnectedCallback;
            callback.onFirstVideoFrame = OnFirstVideoFrameCallback;
            callback.onDeviceListChanged = OnDeviceListChangedCallback;
            callback.onLogCallback = OnLogCallback;
            callback.onCaptureState = OnCaptureWindowStateCallback;

            // If the file is missing or unreadable, this yields an empty collection. Because a new
            // collection object replaces the old one, anything holding the old reference keeps the
            // old instance.
            ParentWindowInfos = GetDeviceHistoryInfo<ParentWindowInfo>(LatestMirrorListPath);

            Task.Factory.StartNew(async () =>
            {
                // Start time in ticks. The elapsed time is reported as a start event once
                // initialisation finishes.
                var time = DateTime.Now.Ticks;
                // The install path runs only when the service is absent. It launches the installer
                // through the shell, waits for its UI to be idle, raises its window, and then
                // waits for the installer to exit.
                if (!ServiceHelper.HasService("Bonjour Service"))
                {
                    log.Info("start install bonjourbylocal!");
                    BehaviorData.AddEventEX("BonjourInstall", "startInstallBJ", "1");
                    Process p = new Process();
                    p.StartInfo.FileName = Environment.Is64BitOperatingSystem ? innerBonjourInstallFilex64 : innerBonjourInstallFilex86;
                    try
                    {
                        p.StartInfo.UseShellExecute = true;
                        p.Start();
                        p.WaitForInputIdle();
                        await Task.Delay(500);
                        // The 500 ms pause after WaitForInputIdle gives the installer time to
                        // expose a main window handle before that handle is passed to
                        // SetWindowPos.
                        WINAPI.SetWindowPos(p.MainWindowHandle, -1, 0, 0, 0, 0, 3);
                        p.WaitForExit();
                        log.Info("Install Bonjour Success!");
                    }
                    catch (Exception e)
                    {
                        log.Error(e.Message);
                    }
                    // If the service is installed but not running, it is started, with pauses of
                    // 500 ms before and 1500 ms after. The error text from StartService is not
                    // checked.
                    if (!ServiceHelper.ServiceIsRunning("Bonjour Service"))
                    {
                        await Task.Delay(500);
                        string error;
                        ServiceHelper.StartService("Bonjour Service", out error);
                        await Task.Delay(1500);
                    }
                    // If the service is still missing after the installer, a failure event is
                    // recorded and a tip window is shown on the UI thread. Startup continues
                    // either way.
                    if (!ServiceHelper.HasService("Bonjour Service"))
                    {
                        BehaviorData.AddEventEX("BonjourInstall", "errorInstallBJ", "1");
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            MessageTipWindow dw = new MessageTipWindow();
                            try
                            {
                                // Setting the owner throws if the main window is not available, so
                                // the window falls back to centring on the screen.
                                dw.Owner = global::ZalveTec.MainWindow.Instance;
                            }
                            catch (Exception)
                            {
                                dw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                            dw.Show();
                        });
                    }
                }
                // The callback table is registered before WXCastInit and again after it.
                WXCastLib.WXCastSetCallback(callback);
                StartServiceStatus = WXCastInit(ProductNameHelper.UserName, "appid", "activecode");
                OpenUsbMonitor();
                // Elapsed time is rounded up to whole seconds. For example, 12,000,000 ticks is
                // 1.2 s and is reported as "2".
                TimeSpan costTime = new TimeSpan(DateTime.Now.Ticks - time);
                BehaviorData.AddEventEX("start", "startTime", Math.Ceiling(costTime.TotalSeconds).ToString());
                StartServiceResult?.Invoke(StartServiceStatus);
                WXCastLib.WXCastSetCallback(callback);
                // Config calls were no-ops until this point. SetConfig then pushes the saved
                // settings, and the device limit becomes 4 for an activated account or 1
                // otherwise.
                AppSettings.CanSetConfig = true;
                DelegateHelper.OnRefreshNetCode?.Invoke();
                SetConfig();
                WXCastLib.WXSetMaxDeviceCount(Account.IsActived ? 4 : 1);
            });
        }


        /// <summary>
        /// Looks up a device by device id, while GetConnectDevice looks one up by connection id.
        /// Both return null when nothing matches.
        /// </summary>
        public static DeviceInfo GetConnectDeviceInfo(int id)
        {
            return DeviceInfos.FirstOrDefault(o => o.ID == id);
        }

        public static DeviceInfo GetConnectDevice(int connectId)
        {
            return DeviceInfos.FirstOrDefault(o => o.ConnectedId == connectId);
        }

        public static PushWindowInfo GetPushWindowInfo()
        {
            return PushWindowInfos.FirstOrDefault(o => o.IsPushWindow);
        }

        /// <summary>
        /// Converts setting indices into native values. Video quality is the index minus one, FPS
        /// is the index times 30 (index 2 gives 60), and bitrate is the index times 2000 (index 3
        /// gives 6000). AirPlay quality is clamped to at least 1, and the virtual monitor is always
        /// enabled.
        /// </summary>
        private static void SetConfig()
        {
            WXConfigSet(AudioDeviceStr, AppSettings.VoiceIndex);
            WXConfigSet(VideoQualityStr, AppSettings.PcMirrorResolutionIndex - 1);
            WXSetAirplayQuality(AppSettings.AirPlayResolutionIndex);
            WXConfigSet(AllowControl, AppSettings.AllowControl ? 1 : 0);
            WXConfigSet(CursorVisibility, AppSettings.CursorIndex);
            WXConfigSet(FPSIntStr, AppSettings.FPSSetIndex * 30);
            WXConfigSet(VBitrateStr, AppSettings.BitrateIndex * 2000);
            WXConfigSet(EnableVirtualMonitor, 1);
        }

        /// <summary>
        /// Marks a device as the target of an outgoing cast, so its OnConnected takes the push
        /// path. The id must already be in DeviceInfos, or the null lookup result makes the
        /// assignment throw.
        /// </summary>
        public static void SetPushOutFlag(int id)
        {
            var deviceInfo = GetConnectDeviceInfo(id);
            deviceInfo.IsPushOut = true;
        }

        /// <summary>
        /// Screens always count as existing. Windows are matched on the full WindowName, not on the
        /// shortened display Name.
        /// </summary>
        public static bool IsWindowExist(PushWindowInfo item)
        {
            return item.IsScreen || PushWindowInfos.Any(o => o.WindowName == item.WindowName);
        }

        /// <summary>
        /// Matches a screen by Screen number and a window by WindowName. First throws when nothing
        /// matches, so the item must come from the current PushWindowInfos. Other entries' flags
        /// are not cleared, so GetPushWindowInfo returns the first flagged entry in list order.
        /// </summary>
        public static void SetPushWindowInfo(PushWindowInfo item)
        {
            PushWindowInfo pushWindowInfo;
            if (item.IsScreen)
            {
                pushWindowInfo = PushWindowInfos.First(o => o.Screen == item.Screen);
            }
            else
            {
                pushWindowInfo = PushWindowInfos.First(o => o.WindowName == item.WindowName);
            }

            pushWindowInfo.IsPushWindow = true;
        }

        /// <summary>
        /// Takes a snapshot of connected devices with ToList and stops each session by its
        /// ConnectedId. The state updates for those stops arrive later through OnDisconnected.
        /// </summary>
        public static void DisConnectEquip()
        {
            if (DeviceInfos.Count > 0)
            {
                List<DeviceInfo> connectedList = DeviceInfos.Where(o => o.IsConnected).ToList();
                if (connectedList.Count > 0)
                {
                    foreach (DeviceInfo info in connectedList)
                    {
                        StopStream(info.ConnectedId);
                    }
                }
            }
        }

        /// <summary>
        /// Any failure, such as a missing file, bad data, or a file written with a different
        /// element type (which makes the cast fail), is logged and yields an empty collection,
        /// never null.
        /// </summary>
        public static ObservableCollection<T> GetDeviceHistoryInfo<T>(string path)
        {
            ObservableCollection<T> collection = new ObservableCollection<T>();
            try
            {
                using (Stream s = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    collection = (ObservableCollection<T>)new BinaryFormatter().Deserialize(s);
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("get {0} history error : {1}", typeof(T), e.Message);
            }

            return collection;
        }

        /// <summary>
        /// Strings sent to WXCastLib are encoded as UTF-8 byte arrays, here and in the wrappers
        /// below.
        /// </summary>
        public static void WXChangeDeviceName(string name)
        {
            WXCastLib.WXSetDeviceName(Encoding.UTF8.GetBytes(name));
        }

        /// <summary>
        /// Called once by StartService, right after WXCastInit.
        /// </summary>
        public static void OpenUsbMonitor()
        {
            WXCastLib.WXCastInitVirtualDisplay();
        }

        public static int WXCastInit(string name, string appid, string activeCode)
        {
            return WXCastLib.WXCastInit(Encoding.UTF8.GetBytes(name), Encoding.UTF8.GetBytes(appid), Encoding.UTF8.GetBytes(activeCode));
        }

        public static void WindowCapture(string name)
        {
            WXCastLib.WXWindowCapture(Encoding.UTF8.GetBytes(name));
        }

        public static void ScreenCapture(int id)
        {
            WXCastLib.WXMonitorCapture(id);
        }

        /// <summary>
        /// The audio source for recording comes from AppSettings.RecVoiceIndex, not from a
        /// parameter.
        /// </summary>
        public static void WXStartRecord(int connectId, string recFilePath, int nFps, int mode)
        {
            WXCastLib.WXStartRecord(connectId, Encoding.UTF8.GetBytes(recFilePath), nFps, AppSettings.RecVoiceIndex,
                mode);
        }

        public static void WXCastStopRecord(int connectId)
        {
            WXCastLib.WXStopRecord(connectId);
        }

        public static void WXCastRotate(int connectId, int Rotation)
        {
            WXCastLib.WXDisplayRotate(connectId, Rotation);
        }

        /// <summary>
        /// Uninitialises only if startup reached the point of setting CanSetConfig, so calling this
        /// earlier does nothing.
        /// </summary>
        public static void StopService()
        {
            if (AppSettings.CanSetConfig)
            {
                WXCastLib.WXCastUninit();
            }
        }


        /// <summary>
        /// OnFirstVideoFrame passes the content handle of the session's ParentWindow, so native
        /// video renders into that window.
        /// </summary>
        public static void ShowViewWindow(int connectId, int handle)
        {
            WXCastLib.WXCastStartView(connectId, handle);
        }

        /// <summary>
        /// PushStream casts to a device and PullStream receives from one, both by device id.
        /// StopStream takes a connection id instead.
        /// </summary>
        public static void PushStream(int deviceId)
        {
            WXCastLib.WXCastTo(deviceId);
        }


        public static void PullStream(int deviceId)
        {
            WXCastLib.WXCastFrom(deviceId);
        }

        public static void StopStream(int connectId)
        {
            WXCastLib.WXCastStop(connectId);
        }

        public static void WXConfigSet(string name, int mode)
        {
            WXCastLib.WXConfigSet(Encoding.UTF8.GetBytes(name), mode);
        }

        /// <summary>
        /// Values below 1 are raised to 1. For example, 0 becomes 1 and 3 stays 3.
        /// </summary>
        public static void WXSetAirplayQuality(int mode)
        {
            WXCastLib.WXAirplayQuality((mode >= 1) ? mode : 1);
        }

        public static string WXCastGetMirrorCode(int length = 0, bool needFresh = false)
        {
            needFresh = false;
            // Returns an empty string until startup has finished. After that, the native pointer
            // is read as an ANSI string.
            if (!AppSettings.CanSetConfig)
            {
                return "";
            }
            return Marshal.PtrToStringAnsi(WXCastLib.WXCastGetCode(length, needFresh));
        }

        /// <summary>
        /// Returns the native result code for adding the device by its IP text.
        /// </summary>
        public static int WXCastAddMirrorDevice(string ip)
        {
            return WXCastLib.WXCastAddDevice(Encoding.UTF8.GetBytes(ip));
        }

        /// <summary>
        /// Native code fills the four edges through the ref parameters. Callers can pass these
        /// values to SetRenderRect for the same connection.
        /// </summary>
        public static void CalculBlackEdge(int connectid, ref float left, ref float top, ref float right, ref float bottom)
        {
            WXCastLib.WXDetectBlackEdge(connectid, ref left, ref top, ref right, ref bottom);
        }

        public static void SetRenderRect(int connectid, float left, float top, float right, float bottom)
        {
            WXCastLib.WXSetRenderRect(connectid, left, top, right, bottom);
        }
        /// <summary>
        /// Registered as onCaptureState so native code holds a valid pointer; the state values it
        /// receives are ignored.
        /// </summary>
        private static void OnCaptureWindowState(int connectId, int state)
        {

        }

        /// <summary>
        /// Moves files whose names end in "dmp" from the top level of the source folder. It creates
        /// the target folder when needed and deletes any same-named target first, because File.Move
        /// fails if the target exists. A missing source folder is logged and nothing moves.
        /// </summary>
        private static void MoveAllFiles(string sourceFolderPath, string targetFolderPath)
        {
            if (!Directory.Exists(sourceFolderPath))
            {
                log.Error(sourceFolderPath + " not exists!");
                return;
            }
            if (!Directory.Exists(targetFolderPath))
            {
                Directory.CreateDirectory(targetFolderPath);
            }

            foreach (var file in Directory.GetFiles(sourceFolderPath))
            {
                log.Info(file);
                if (file.EndsWith("dmp"))
                {
                    var fileName = Path.GetFileName(file);
                    var targetPath = Path.Combine(targetFolderPath, fileName);
                    if (File.Exists(targetPath))
                    {
                        File.Delete(targetPath);
                    }
                    File.Move(file, targetPath);
                }
            }
        }
        /// <summary>
        /// Level 5 messages under one specific AppType open a feedback dialog. Separately, every
        /// message at or above AppSettings.LogLevel is logged; for example, LogLevel 3 logs levels
        /// 3, 4 and 5.
        /// </summary>
        private static void OnLog(int level, string logStr)
        {
            if (level == 5 && AppSettings.AppType == "ads-pin")
            {
                // Dispatcher.Invoke blocks the native calling thread until the dialog closes and
                // any upload has finished.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    FeedbackLocalDialogWindow dlg = new FeedbackLocalDialogWindow();
                    try
                    {
                        dlg.Owner = global::ZalveTec.MainWindow.Instance;
                    }
                    catch (Exception)
                    {
                        dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    dlg.ShowDialog();
                    bool result = dlg.DialogResult.Value;

                    // Declining the dialog returns from the UI delegate without moving or
                    // uploading anything.
                    if (!result)
                    {
                        return;
                    }

                    try
                    {
                        // Dump files move from the local app data path into the log folder. Then
                        // every file in that folder, not only the dumps, is attached to the
                        // feedback.
                        var fromPath = AppSettings.LocalAppdataPath;
                        var toPath = Path.Combine(AppSettings.UserAppDataPath, @"log\");

                        log.Info("start copy file!");
                        MoveAllFiles(fromPath, toPath);
                        foreach (string filePath in Directory.EnumerateFiles(toPath, "*"))
                        {
                            Feedback.AddLogFile(filePath, false);
                        }

                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat("Error in feedback adding log, {0}.", ex.Message);
                    }

                    //do uploading crash log
                    bool uploaded = false;
                    // The flag is set when the upload ends, failed or not, so the wait below ends too.
                    Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                            log.InfoFormat("start upload!");
                            await Feedback.SubmitFeedback(false);
                            log.Info("upload complete");
                        }
                        finally
                        {
                            uploaded = true;
                            log.Info("reset flag");
                        }
                    });
                    // Polling in 50 ms steps keeps this delegate, and with it the UI thread,
                    // waiting until the upload task sets the flag.
                    while (true)
                    {
                        if (uploaded)
                        {
                            break;
                        }
                        Thread.Sleep(50);
                    }
                    
                });
            }
            if (AppSettings.LogLevel <= level)
            {
                log.Info(logStr);
            }
        }

        /// <summary>
        /// Ignores device ids not present in DeviceInfos. Otherwise it records the connection id
        /// and raises OnDeviceConnected. An incoming session becomes a ConnectMgr entry, while a
        /// pushed-out device completes the wait in PushWindow.
        /// </summary>
        private static void OnConnected(int deviceId, int connectId)
        {
            if (!DeviceInfos.Any(o => o.ID == deviceId))
            {
                log.Error("deviceid is not exist in deviceList!");
                return;
            }

            DeviceInfo info = GetConnectDeviceInfo(deviceId);

            if (info != null)
            {
                info.IsConnected = true;
                info.ConnectedId = connectId;
            }

            DelegateHelper.OnDeviceConnected?.Invoke();

            if (!GetConnectDeviceInfo(deviceId).IsPushOut)
            {
                // Falls back to a fixed name when the device reported none.
                string name = info.Name ?? "Letsview";

                     ConnectMgr.AddConnectInfo(connectId, name, ConnectType.SenderFormVNC);

                     BehaviorData.AddEventEX("Receive", "receiveDevice", BehaviorData.GetDeviceType(info.Type));
            }
            else
            {
                // NoError is stored before Release so PushWindow reads the success value as soon
                // as it wakes.
                if (pushErrorPairs.ContainsKey(deviceId))
                {
                    pushErrorPairs[deviceId] = PushError.NoError;
                }
                if (pushPairs.ContainsKey(deviceId))
                {
                    pushPairs[deviceId].Release();
                }

               BehaviorData.AddEventEX("ShareScreenPage", "shareDevice", BehaviorData.GetDeviceType(info.Type));

            }

        }

        /// <summary>
        /// Clears the device's connection state, then closes the session's window and ConnectMgr
        /// entry on the UI thread. When no device is left connected, it navigates to the PinCode
        /// page.
        /// </summary>
        private static void OnDisconnected(int deviceId, int connectId, int status)
        {
            if (preConnectedInfo.ContainsKey(deviceId))
            {
                preConnectedInfo.Remove(deviceId);
            }

            DeviceInfo info = GetConnectDeviceInfo(deviceId);
            info.IsConnected = false;
            info.ConnectedId = 0;
            // An extend session's virtual monitor goes with it, as on the share page's Stop.
            if (info.IsPushOut && MirrorScreenEx)
            {
                WXCastLib.WXRemoveMonitor();
                MirrorScreenEx = false;
            }
            // IsPushOut is cleared only after the virtual-monitor check above, which reads it.
            info.IsPushOut = false;

            // Evaluated after this device's IsConnected is cleared, so only other devices count.
            bool anyConnected = DeviceInfos.Any(o => o.IsConnected);

            Application.Current.Dispatcher.Invoke(() =>
            {
                ParentWindowMgr.CloseWindow(connectId);

                ConnectMgr.RemoveConnectInfo(connectId);

                if (!anyConnected)
                {
                    NavigationServiceHelper.NavigateToPage(FrameType.PinCode, false, 0);
                }
            });


            log.InfoFormat("current disconnected status is : {0}", status);
        }

        /// <summary>
        /// Native code passes a pointer to count WXDevice structs laid out back to back. Record i
        /// is read at offset i times the struct size; for example, with a 300-byte struct the third
        /// record starts at byte 600. A null pointer or a count of zero leaves DeviceInfos
        /// unchanged and ConnectedDeviceInfos empty.
        /// </summary>
        private static void OnDeviceListChanged(IntPtr device, int count)
        {
            List<WXDevice> list = new List<WXDevice>();
            if (device != IntPtr.Zero && count > 0)
            {
                int nDevSize = Marshal.SizeOf(typeof(WXDevice));
                for (int i = 0; i < count; i++)
                {
                    WXDevice dev = (WXDevice)Marshal.PtrToStructure(IntPtr.Add(device, i * nDevSize), typeof(WXDevice));
                    list.Add(dev);
                }
            }

            ObservableCollection<DeviceInfo> connectedDeviceInfos = new ObservableCollection<DeviceInfo>();
            if (list.Count > 0)
            {
                foreach (WXDevice wxDevice in list)
                {
                    if (wxDevice.type != 5)
                    {
                            connectedDeviceInfos.Add(new DeviceInfo()
                            {
                                Name = GetStringByByte(wxDevice.name),
                                IP = GetStringByByte(wxDevice.ip),
                                MirrorCode = GetStringByByte(wxDevice.mirrorcode),
                                Port = wxDevice.port,
                                Type = wxDevice.type,
                                ID = wxDevice.id,
                                Features = wxDevice.features
                            });
                    }

                    // Upsert by id: a known device keeps its object and connection fields and has
                    // only its reported fields refreshed. Devices missing from the new list stay
                    // in DeviceInfos.
                    if (!DeviceInfos.Any(o => o.ID == wxDevice.id))
                    {
                        DeviceInfos.Add(new DeviceInfo()
                        {
                            Name = GetStringByByte(wxDevice.name),
                            IP = GetStringByByte(wxDevice.ip),
                            MirrorCode = GetStringByByte(wxDevice.mirrorcode),
                            Port = wxDevice.port,
                            Type = wxDevice.type,
                            ID = wxDevice.id,
                            Features = wxDevice.features
                        });
                    }
                    else
                    {
                        var item = DeviceInfos.FirstOrDefault(o => o.ID == wxDevice.id);
                        item.Name = GetStringByByte(wxDevice.name);
                        item.IP = GetStringByByte(wxDevice.ip);
                        item.MirrorCode = GetStringByByte(wxDevice.mirrorcode);
                        item.Port = wxDevice.port;
                        item.Type = wxDevice.type;
                        item.ID = wxDevice.id;
                        item.Features = wxDevice.features;
                    }
                }

               

                
            }

            // The reference is replaced rather than edited in place, so subscribers to
            // OnDeviceListChanged must read the field again.
            ConnectedDeviceInfos = connectedDeviceInfos;
            DelegateHelper.OnDeviceListChanged?.Invoke();
        }

        /// <summary>
        /// Fixed-size native buffers are decoded as UTF-8 and every NUL is removed, not only the
        /// trailing ones. For example, the bytes "ab" followed by two zeros give "ab".
        /// </summary>
        private static string GetStringByByte(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes).Replace("\0", "");
        }

        /// <summary>
        /// Rebuilds PushWindowInfos from scratch: screens first, then windows. nItemCount is
        /// reused, so the second native call overwrites it with the window count. An item that
        /// fails to convert is logged and skipped.
        /// </summary>
        public static void GetPushWindowInfos()
        {
            PushWindowInfos?.Clear();
            int nItemCount = 0;
            IntPtr monitorList = WXCastLib.WXGetMonitorList(ref nItemCount);

            List<ScreenInfo> screenInfos = new List<ScreenInfo>();
            if (monitorList != IntPtr.Zero && nItemCount > 0)
            {
                int nDevSize = Marshal.SizeOf(typeof(ScreenInfo));
                for (int i = 0; i < nItemCount; i++)
                {
                    ScreenInfo monitorInfo =
                        (ScreenInfo)Marshal.PtrToStructure(IntPtr.Add(monitorList, i * nDevSize),
                            typeof(ScreenInfo));
                    screenInfos.Add(monitorInfo);
                }
            }

            IntPtr windowList = WXCastLib.WXGetWindowList(ref nItemCount);
            List<WindowInfo> windowInfos = new List<WindowInfo>();
            if (windowList != IntPtr.Zero && nItemCount > 0)
            {
                int nDevSize = Marshal.SizeOf(typeof(WindowInfo));
                for (int i = 0; i < nItemCount; i++)
                {
                    WindowInfo windInfo =
                        (WindowInfo)Marshal.PtrToStructure(IntPtr.Add(windowList, i * nDevSize), typeof(WindowInfo));
                    windowInfos.Add(windInfo);
                }
            }

            if (screenInfos.Count > 0)
            {
                foreach (ScreenInfo info in screenInfos)
                {
                    try
                    {
                        // The display name is the localised "screen" text plus a one-based number,
                        // so screen 0 shows as 1.
                        PushWindowInfos.Add(new PushWindowInfo()
                        {
                            IsScreen = true,
                            Name = LangEx.Get("screen") + (info.screen + 1).ToString(),
                            Screen = info.screen,
                            ThumbPath = GetStringByByte(info.thumb),
                            ThumbSource = ImageHelper.GetThumbFromPath(GetStringByByte(info.thumb))
                        });
                    }
                    catch (Exception e)
                    {
                        log.Error(e.Message);
                    }
                }

            }
            if (windowInfos.Count > 0)
            {


                foreach (WindowInfo info in windowInfos)
                {
                    try
                    {
                        string windows = GetStringByByte(info.window);
                        // Cuts the display name at the first colon when that colon sits past
                        // position 1. "Notes:doc" has its colon at 5, and 5 - 1 > 0, so the name
                        // is "Notes". "a:b" has its colon at 1, giving index 0 and an empty name.
                        // Text without a colon keeps its full length.
                        int index = windows.Contains(":") ? (windows.IndexOf(":") - 1 > 0 ? windows.IndexOf(":") : 0) : windows.Length;

                        PushWindowInfos.Add(new PushWindowInfo()
                        {
                            Name = GetStringByByte(info.window).Substring(0, index),
                            WindowName = GetStringByByte(info.window),
                            ThumbPath = GetStringByByte(info.thumb),
                            ThumbSource = ImageHelper.GetThumbFromPath(GetStringByByte(info.thumb))
                        });
                    }
                    catch (Exception e)
                    {
                        log.Error(e.Message);
                    }
                }

            }
        }

        /// <summary>
        /// Returns null for null or empty data. OnLoad caching reads the whole stream during
        /// EndInit, so the stream can be disposed afterwards, and Freeze makes the image usable
        /// from other threads.
        /// </summary>
        static private ImageSource ConvertByteArrayToImage(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;
            using (var mem = new MemoryStream(data))
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = mem;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        /// <summary>
        /// Ignores connection ids that no device holds. The first frame of a session without a
        /// window creates a ParentWindow sized to the frame, registers it, and binds native
        /// rendering to its content handle. Frames for a session that already has a window only
        /// report the new size.
        /// </summary>
        private static void OnFirstVideoFrame(int connectId, int width, int height)
        {
            if (!DeviceInfos.Any(o => o.ConnectedId == connectId))
            {
                return;
            }


            if (!ParentWindowMgr.sessionWinMap.ContainsKey(connectId))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ParentWindow parentWindow = new ParentWindow(connectId, width, height);
                    parentWindow.Show();
                    // The window is registered in ParentWindowMgr before rendering starts, so
                    // later frames for this connection take the size-report branch.
                    ParentWindowMgr.AddParentWindow(connectId, parentWindow);
                    ShowViewWindow(connectId, (int)parentWindow.GetContentHandle());

                    DelegateHelper.OnReportWindowChanged.Invoke(connectId, width, height);


                    DelegateHelper.OnReceiveRendered?.Invoke();

                    // Turning Topmost on, activating, and turning it off again brings the new
                    // window to the front without leaving it always on top.
                    parentWindow.Topmost = true;
                    parentWindow.Activate();
                    parentWindow.Topmost = false;

                    //for csdl problem: send w + h and window is normal , window rect is adaptive to the renderrect
                    ViewModelLocator.Instance.Main.MinimizeMainWindow();
                });
            }
            else
            {
                DelegateHelper.OnReportWindowChanged.Invoke(connectId, width, height);
            }
        }
    }
}
