/*
 * Keeps one shared state for projecting many Android devices into a WPF host window and driving
 * them together. A list of known devices is rebuilt from adb listings, triggered by USB hot-plug
 * WMI events through a one-second debounce timer, then merged, pruned and de-duplicated by
 * identity and IP. A dictionary of projection entries, keyed by serial, tracks each session from
 * connect to close. Connecting registers an entry first and only creates the embedded view when
 * the first video frame arrives, on the dispatcher thread. Input from the chosen host device is
 * re-sent to every other live projection while sync is on. Attach must run before connecting, and
 * EnsureGroupControlCoreReady resolves the server binary and starts the watchers.
 */
using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.Controls;
using Zenvitor.ZalveTec.Localization;
using Zenvitor.ZalveTec.Views;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace Zenvitor.ZalveTec.GroupControl
{
    public sealed class GroupMirrorMgr
    {
        /// <summary>
        /// Lazy&lt;T&gt; built with only a factory uses its thread-safe default mode, so the
        /// private constructor runs once even if Instance is first read from several threads.
        /// </summary>
        private static readonly Lazy<GroupMirrorMgr> Lazy = new Lazy<GroupMirrorMgr>(() => new GroupMirrorMgr());
        private static readonly ILog log = LogManager.GetLogger(typeof(GroupMirrorMgr));

        public static GroupMirrorMgr Instance => Lazy.Value;

        private GroupMirrorMgr()
        {
        }

        #region 状态机

        /// <summary>
        /// Raised from NotifyFirstProjectionStartedIfNeeded once the first embedded view is
        /// attached. The _firstProjectionNotified flag stops repeats until every projection has
        /// stopped.
        /// </summary>
        public event Action FirstProjectionStarted;
        /// <summary>
        /// Raised whenever NotifyAllProjectionsStoppedIfNeeded finds the projection dictionary
        /// empty. That call also re-arms FirstProjectionStarted for the next projection.
        /// </summary>
        public event Action AllProjectionsStopped;

        /// <summary>当前已建立的投放会话（按设备序列号作键）。</summary>
        private readonly Dictionary<string, ProjectionEntry> _projections = new Dictionary<string, ProjectionEntry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>投放对：窗口形态 / 嵌入形态二选一。</summary>
        private sealed class ProjectionEntry
        {
            /// <summary>
            /// Owner and serial are captured so the close handlers can report back to the manager
            /// under the dictionary key this entry was stored with.
            /// </summary>
            private readonly GroupMirrorMgr _owner;
            private readonly string _serial;
            /// <summary>
            /// The exact delegate instances are kept because event removal only matches the same
            /// delegate; a fresh lambda in UnwireClosed would leave the handler attached.
            /// </summary>
            private Action<ControlWindow> _winHandler;
            private Action<ControlDeviceView> _embHandler;

            public ProjectionEntry(GroupMirrorMgr owner, string serial)
            {
                _owner = owner;
                _serial = serial;
            }
            public ControlWindow     Window   { get; set; }
            public ControlDeviceView Embedded { get; set; }
            public ControlDevice     Device   { get; set; }

            /// <summary>
            /// Hooks only one surface. Window wins when both are set, and nothing is wired when
            /// neither is set, so call it only after the surface has been assigned.
            /// ConnectSingleDevice sets Embedded first and then calls this.
            /// </summary>
            public void WireClosed()
            {
                if (Window != null)
                {
                    _winHandler = cw => _owner.OnProjectionClosed(_serial);
                    Window.DeviceDisconnected += _winHandler;
                }
                else if (Embedded != null)
                {
                    _embHandler = v => _owner.OnProjectionClosed(_serial);
                    Embedded.SessionClosed += _embHandler;
                }
            }

            /// <summary>
            /// Clears both handler fields after removal, so a second call does nothing and a later
            /// WireClosed starts from a clean state.
            /// </summary>
            public void UnwireClosed()
            {
                if (Window != null && _winHandler != null) Window.DeviceDisconnected -= _winHandler;
                if (Embedded != null && _embHandler != null) Embedded.SessionClosed -= _embHandler;
                _winHandler = null;
                _embHandler = null;
            }

            /// <summary>
            /// Each teardown step sits in its own try, so a throwing Disconnect does not skip Close
            /// or the null-outs. When an embedded view exists, only its SilentDisconnect is called
            /// and Device is not disposed here. Device is disposed directly only when there is no
            /// embedded view.
            /// </summary>
            public void DisposeProjection()
            {
                if (Window != null)
                {
                    try { Window.Disconnect(); } catch { }
                    try { Window.Close(); } catch { }
                    Window = null;
                }
                if (Embedded != null)
                {
                    try { Embedded.SilentDisconnect(); } catch { }
                    Embedded = null;
                }
                else if (Device != null)
                {
                    try { Device.Dispose(); } catch { }
                }
                Device = null;
            }

            /// <summary>
            /// Brings an existing projection forward: a window is activated, otherwise the embedded
            /// panel is asked to take focus. Nothing happens when neither surface exists.
            /// </summary>
            public void Activate()
            {
                if (Window != null)
                {
                    try { Window.Activate(); } catch { }
                }
                else
                {
                    Embedded?.TryFocusPanel();
                }
            }
        }

        #endregion

        #region UI 控件与上下文

        private ControlCenter _view;
        private bool _running;

        /// <summary>
        /// Guards the Application.Exit subscription in EnsureGroupControlCoreReady so repeated
        /// calls add the cleanup handler only once.
        /// </summary>
        private bool _exitCleanupRegistered = false;

        /// <summary>注入 WPF 宿主控件。</summary>
        public void Attach(ControlCenter view)
        {
            // Re-attaching the same view skips Detach but still resets the session counters and
            // rebinds the list. A different view first tears down everything tied to the old one.
            if (view == null) return;
            if (_view != null && _view != view)
            {
                Detach(_view);
            }

            _view = view;
            // Starts a new reporting session. ReportGroupControlSessionIfNeeded sends the peak
            // count once when the view detaches or the main window closes.
            _groupControlSessionActive = true;
            _groupControlSessionMaxProjectionCount = 0;
            if (_view.DeviceList != null)
            {
                _view.DeviceList.ItemsSource = _deviceListItems;
            }
            RefreshListUI();
        }

        /// <summary>解绑只在当前宿主是它自己时才执行，切换页面更安全。</summary>
        public void Detach(ControlCenter view)
        {
            // A stale view asking to detach after another view has taken over is ignored, so it
            // cannot stop the new view's projections.
            if (view == null || _view != view) return;
            // Reporting first flips the session inactive, so
            // UpdateGroupControlSessionMaxProjectionCount does nothing during the teardown that
            // follows.
            ReportGroupControlSessionIfNeeded();
            StopAllDevices();
            if (view.DeviceList != null) view.DeviceList.ItemsSource = null;
            _view = null;
        }

        // ── USB 设备热插拔 WMI 监听 ──
        private System.Management.ManagementEventWatcher _usbInsertWatcher;
        private System.Management.ManagementEventWatcher _usbRemoveWatcher;
        private DispatcherTimer _debounceTimer;
        /// <summary>
        /// Master device list. It holds USB rows keyed by UsbSerial and TCP-only rows whose
        /// UsbSerial holds an "ip:port" string. RefreshDeviceListAsync is the main writer.
        /// </summary>
        private readonly List<GroupControlDeviceInfo> _knownDevices = new List<GroupControlDeviceInfo>();
        /// <summary>
        /// Bound to the ListBox and fully rebuilt by RefreshListUI from the visible subset of
        /// _knownDevices on every refresh.
        /// </summary>
        private readonly ObservableCollection<GroupControlDeviceInfo> _deviceListItems = new ObservableCollection<GroupControlDeviceInfo>();
        /// <summary>
        /// Serial of the host device whose input is mirrored to the others. It is cleared whenever
        /// that device's projection is removed.
        /// </summary>
        private string _hostSerial;
        /// <summary>
        /// Maps base label to stable identity to numeric suffix, so same-named devices keep their
        /// numbers across refreshes for the life of this singleton.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, int>> _labelSuffixAssignments = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Serials from the most recent adb listing. Visibility, pruning and counterpart checks all
        /// compare against this snapshot.
        /// </summary>
        private readonly HashSet<string> _lastAdbSerials = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// USB serial to UTC expiry. It keeps a device visible and unpruned while it moves from USB
        /// to Wi-Fi.
        /// </summary>
        private readonly Dictionary<string, DateTime> _wifiMigrationGraceUntil = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// USB serial to UTC expiry. It makes a freshly enabled tcpip device count as having a
        /// Wi-Fi counterpart before the listing shows it.
        /// </summary>
        private readonly Dictionary<string, DateTime> _tcpipReadyGraceUntil = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        private bool _usbWatcherStarted;
        /// <summary>
        /// Volatile so a toggle made on the UI thread is seen by broadcast calls that may run on
        /// other threads.
        /// </summary>
        private volatile bool _groupControlEnabled = true;
        private bool _firstProjectionNotified = false;
        private bool _groupControlSessionActive = false;
        private int _groupControlSessionMaxProjectionCount = 0;
        private string _serverPath;
        private string _serverVersion;
        /// <summary>
        /// AllocPort pre-increments, so the first server port handed out is 27184, then 27185, and
        /// so on.
        /// </summary>
        private int _nextPort = 27183;
        /// <summary>
        /// Compared with the raw entry count, so sessions that are still connecting and have no
        /// surface yet also use up slots.
        /// </summary>
        private const int MaxGroupProjectionCount = 20;
        #endregion

        private Dispatcher GetDispatcher()
        {
            // Prefers the host view's dispatcher, then the application's, and falls back to the
            // calling thread's dispatcher when no application exists.
            if (_view != null) return _view.Dispatcher;
            if (Application.Current == null) return Dispatcher.CurrentDispatcher;
            return Application.Current.Dispatcher;
        }

        private ListBox DeviceListCtl => _view?.DeviceList;

        /// <summary>
        /// Can be called repeatedly. The server path is resolved again on every call, and a failure
        /// shows the warning each time. The watchers and the exit handler are set up once.
        /// </summary>
        public void EnsureGroupControlCoreReady()
        {
            InitServerInfo();
            StartUsbDeviceWatcherIfNeeded();

            if (!_exitCleanupRegistered && Application.Current != null)
            {
                _exitCleanupRegistered = true;
                // On application exit the watchers are stopped before the projections, so no late
                // hot-plug refresh runs during shutdown.
                Application.Current.Exit += (s, e) =>
                {
                    StopUsbDeviceWatcher();
                    StopAllDevices();
                };
            }
        }


        /// <summary>
        /// Invoke rather than BeginInvoke, so all cleanup has finished on the UI thread before the
        /// caller continues closing the main window.
        /// </summary>
        public void CleanupOnMainWindowClosing()
        {
            var dispatcher = Application.Current?.Dispatcher ?? _view?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(CleanupOnMainWindowClosingCore);
                return;
            }

            CleanupOnMainWindowClosingCore();
        }

        private void CleanupOnMainWindowClosingCore()
        {
            var app = Application.Current;
            // Materialised with ToList because closing a window changes Application.Windows while
            // it is being enumerated.
            var controlCenters = app?.Windows?.OfType<ControlCenter>().ToList() ?? new List<ControlCenter>();

            foreach (var cc in controlCenters)
            {
                try
                {
                    cc.Close();
                }
                catch (Exception ex)
                {
                    log.Warn("[GroupController] close control center during main window cleanup failed", ex);
                }
            }

            // If closing the control centers did not already detach _view, detach it here.
            // Otherwise report and stop directly so sessions and projections still end.
            if (_view != null)
            {
                try
                {
                    Detach(_view);
                }
                catch (Exception ex)
                {
                    log.Warn("[GroupController] detach control center during main window cleanup failed", ex);
                }
            }
            else
            {
                ReportGroupControlSessionIfNeeded();
                StopAllDevices();
            }

            StopUsbDeviceWatcher();
        }


        private void StartUsbDeviceWatcherIfNeeded()
        {
            // The flag is set before starting, so a start that fails inside StartUsbDeviceWatcher
            // is not retried until StopUsbDeviceWatcher clears it.
            if (_usbWatcherStarted) return;
            _usbWatcherStarted = true;
            StartUsbDeviceWatcher();
        }
        private void InitServerInfo()
        {
            // On failure the path is cleared, so ConnectSingleDevice refuses to connect instead of
            // launching with a bad server.
            if (!ControlDevice.TryResolveServerInfo(out _serverPath, out _serverVersion))
            {
                MessageBoxEx.Show(MessageBoxDiaolog.EnumMessageIcon.Warning, T("groupControlMissingServer"), null, LangEx.Get("ConfirmButton"));
                _serverPath = null;
            }
        }

        private int AllocPort()
        {
            // 原子累加：投放客户端与端口分配必须一一对应。
            return System.Threading.Interlocked.Increment(ref _nextPort);
        }

        private static string T(string key) { return LangEx.Get(key); }

        /// <summary>
        /// An entry only counts as live once a view or window is attached. During ConnectAsync,
        /// before the first frame, it has neither, so status and broadcast lists skip it while the
        /// limit check still counts it.
        /// </summary>
        private static bool HasDisplaySurface(ProjectionEntry p)
        {
            return p != null && (p.Embedded != null || p.Window != null);
        }

        /// <summary>获取当前所有在线的投放设备</summary>
        private List<ControlDevice> GetAllDevices()
        {
            return _projections.Values
                .Where(p => HasDisplaySurface(p) && p.Device != null && p.Device.IsConnected)
                .Select(p => p.Device)
                .ToList();
        }

        /// <summary>
        /// Keeps the peak number of live projections for the current session. For example, 3 live,
        /// then one closes, then 2 live leaves the recorded maximum at 3.
        /// </summary>
        private void UpdateGroupControlSessionMaxProjectionCount()
        {
            if (!_groupControlSessionActive)
                return;

            var count = GetAllDevices().Count;
            if (count > _groupControlSessionMaxProjectionCount)
                _groupControlSessionMaxProjectionCount = count;
        }

        /// <summary>
        /// Sends one behavior event per session with the peak count and then deactivates the
        /// session. Only Attach starts a new one.
        /// </summary>
        private void ReportGroupControlSessionIfNeeded()
        {
            if (!_groupControlSessionActive)
                return;

            _groupControlSessionActive = false;
            BehaviorData.AddEventEX("GroupControlSession", "maxProjectionCount", _groupControlSessionMaxProjectionCount.ToString());
            _groupControlSessionMaxProjectionCount = 0;
        }

        private bool HasReachedGroupProjectionLimit()
        {
            return _projections.Count >= MaxGroupProjectionCount;
        }

        private void NotifyGroupProjectionLimitReached()
        {
            var msg = string.Format(T("groupControlLimitReached"), MaxGroupProjectionCount);
            ShowTopStatus(msg);
            MessageBoxEx.Show(MessageBoxDiaolog.EnumMessageIcon.Warning, msg, null, LangEx.Get("ConfirmButton"));
        }

        /// <summary>
        /// A null or whitespace text collapses the status bar, which is how ClearTopStatus hides
        /// it.
        /// </summary>
        private void ShowTopStatus(string text)
        {
            if (_view?.TxtStatus == null)
                return;

            _view.TxtStatus.Text = text ?? string.Empty;
            _view.TxtStatus.Visibility = string.IsNullOrWhiteSpace(text) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        private void ClearTopStatus()
        {
            ShowTopStatus(null);
        }

        /// <summary>从统一投放状态表读取设备。</summary>
        private ControlDevice GetDevice(string serial)
        {
            if (_projections.TryGetValue(serial, out var p) && HasDisplaySurface(p) &&
                p.Device != null && p.Device.IsConnected)
                return p.Device;
            return null;
        }

        /// <summary>
        /// Rebuilds the visible list from the current known devices without querying adb again.
        /// </summary>
        public void RefreshDeviceListFilterOnly() => RefreshListUI();

        // ==================== USB 设备热插拔监听 ====================
        
        private void StartUsbDeviceWatcher()
        {
            // Any failure is swallowed. If the insert watcher starts and the remove watcher
            // throws, only insertions trigger refreshes. If both fail, the list changes only
            // through explicit refresh calls.
            try
            {
                _usbInsertWatcher = new System.Management.ManagementEventWatcher(
                    new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2")); // 2 = Insert
                _usbInsertWatcher.EventArrived += OnUsbDeviceChanged;
                _usbInsertWatcher.Start();

                _usbRemoveWatcher = new System.Management.ManagementEventWatcher(
                    new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3")); // 3 = Remove
                _usbRemoveWatcher.EventArrived += OnUsbDeviceChanged;
                _usbRemoveWatcher.Start();
            }
            catch (Exception)
            { 
            }
        }

        /// <summary>
        /// Each watcher is torn down in its own try, so a failing Stop on one does not leave the
        /// other running. Clearing the flag lets EnsureGroupControlCoreReady start them again.
        /// </summary>
        private void StopUsbDeviceWatcher()
        {
            try
            {
                if (_usbInsertWatcher != null)
                {
                    _usbInsertWatcher.EventArrived -= OnUsbDeviceChanged;
                    _usbInsertWatcher.Stop();
                    _usbInsertWatcher.Dispose();
                }
            }
            catch { }
            try
            {
                if (_usbRemoveWatcher != null)
                {
                    _usbRemoveWatcher.EventArrived -= OnUsbDeviceChanged;
                    _usbRemoveWatcher.Stop();
                    _usbRemoveWatcher.Dispose();
                }
            }
            catch { }
            _usbInsertWatcher = null;
            _usbRemoveWatcher = null;
            _usbWatcherStarted = false;
        }

        /// <summary>
        /// WMI delivers events on a worker thread. The hop to the dispatcher is needed because the
        /// debounce DispatcherTimer must be created and restarted on its own dispatcher thread.
        /// </summary>
        private void OnUsbDeviceChanged(object sender, EventArrivedEventArgs e)
        {
            GetDispatcher().BeginInvoke(new Action(() => ScheduleRefresh()));
        }

        /// <summary>去抖刷新：1 秒内多次事件只触发一次刷新</summary>
        private void ScheduleRefresh()
        {
            if (_debounceTimer == null)
            {
                _debounceTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                _debounceTimer.Tick += async (s, e) =>
                {
                    // Stopping inside Tick keeps the timer from firing again while the awaited
                    // refresh is still running.
                    _debounceTimer.Stop();
                    await RefreshDeviceListAsync();
                };
            }
            _debounceTimer.Stop();
            _debounceTimer.Start();
        }

        // ==================== 设备列表刷新（ADB 兜底） ====================
        
        public async Task RefreshDeviceListAsync()
        {
            // A short hex tag from the tick count that tags this refresh pass. The retry listing
            // reuses it with "-r2" appended.
            var rid = Environment.TickCount.ToString("x8");
            var adbEntries = await Task.Run(() => AdbHelper.GetAdbDevices());
            LogDeviceListAdbSnapshot(rid, adbEntries);
            // Retries when the listing shows only TCP rows while some known plain-serial device is
            // still marked USB-online. The 800 ms wait gives the USB entry a chance to reappear.
            if (ShouldRetryAdbForTransientUsbMiss(adbEntries))
            {
                log.Warn($"[DeviceList] transient usb miss detected, rid={rid}, retry adb devices");
                await Task.Delay(800);
                adbEntries = await Task.Run(() => AdbHelper.GetAdbDevices());
                LogDeviceListAdbSnapshot(rid + "-r2", adbEntries);
            }

            // The snapshot is replaced before merging because CleanupWifiMigrationGrace,
            // SyncUsbTcpipReadyState and GetVisibleDevices all read it during this pass.
            _lastAdbSerials.Clear();
            foreach (var e in adbEntries)
            {
                if (!string.IsNullOrEmpty(e.Serial))
                    _lastAdbSerials.Add(e.Serial);
            }

            CleanupWifiMigrationGrace();
            var wifiMigrations = new List<Tuple<string, string>>();
            bool changed = MergeDevices(rid, adbEntries, wifiMigrations);

            // Missing name and IP are queried over USB on a background thread. A failed query
            // leaves the field empty, so the device is picked up again on the next refresh. The
            // changed flag is set whether or not anything was filled.
            var devsMissingInfo = _knownDevices.Where(d => d.IsUsbOnline && (string.IsNullOrEmpty(d.Ip) || string.IsNullOrEmpty(d.DeviceName))).ToList();
            if (devsMissingInfo.Count > 0)
            {
                await Task.Run(() =>
                {
                    foreach (var d in devsMissingInfo)
                    {
                        try { if (string.IsNullOrEmpty(d.DeviceName)) d.DeviceName = AdbHelper.GetDeviceName(d.UsbSerial); } catch { }
                        try { if (string.IsNullOrEmpty(d.Ip)) d.Ip = AdbHelper.GetDeviceIp(d.UsbSerial); } catch { }
                    }
                });
                changed = true;
            }

            // Identity is needed by DeduplicateKnownDevicesByIdentity and
            // HasOnlineWifiCounterpart. It is fetched through ActiveSerial, so TCP-only rows that
            // are still listed are queried as well.
            var devsMissingIdentity = _knownDevices.Where(d => KnownDeviceStillInAdb(d, _lastAdbSerials) && string.IsNullOrEmpty(d.DeviceIdentity)).ToList();
            if (devsMissingIdentity.Count > 0)
            {
                await Task.Run(() =>
                {
                    foreach (var d in devsMissingIdentity)
                    {
                        try
                        {
                            var identity = AdbHelper.GetDeviceIdentity(d.ActiveSerial);
                            if (!string.IsNullOrEmpty(identity))
                                d.DeviceIdentity = identity;
                        }
                        catch { }
                    }
                });
                changed = true;
            }

            // Order matters. The tcpip flags are synced before de-duplication so the merged row
            // inherits TcpipReady. Identity merging runs before IP merging so rows with a known
            // identity are combined first.
            if (SyncUsbTcpipReadyState(rid)) changed = true;

            if (DeduplicateKnownDevicesByIdentity(rid))
                changed = true;

            if (DeduplicateKnownDevicesByIp(rid))
                changed = true;

            // Each migration pair holds the USB serial that went offline and the Wi-Fi serial seen
            // in the listing. The Wi-Fi serial is rebuilt from the known IP when one exists.
            foreach (var migration in wifiMigrations)
            {
                var oldSerial = migration.Item1;
                var wifiSerial = migration.Item2;
                // 已知设备带有 IP 时，直接用 <ip>:5555 连接。
                var oldDev = FindKnownDeviceBySerial(oldSerial);
                if (oldDev != null && !string.IsNullOrEmpty(oldDev.Ip))
                {
                    wifiSerial = oldDev.Ip + ":5555";
                }
                var host = wifiSerial.Split(':')[0];
                await Task.Delay(800);
                bool okConnect = false;
                await Task.Run(() => { okConnect = AdbHelper.TryConnectTcp(host, 5555); });
                // A failed connect is only logged. The migration below still runs, and its own
                // connect attempt decides the result.
                if (!okConnect)
                {
                    log.Warn($"[DeviceList] wifi migration connect failed, rid={rid}, oldSerial={oldSerial}, wifiSerial={wifiSerial}");
                }
                await Task.Delay(2000);
                // Migration only happens if a projection was open under the old USB serial.
                // Devices that were merely listed just switch rows.
                if (_projections.ContainsKey(oldSerial))
                {
                    await MigrateToWifi(oldSerial, wifiSerial);
                }
            }

            LogDeviceListKnownState(rid, "end");
            if (_view != null)
                await _view.Dispatcher.InvokeAsync(() => RefreshListUI(rid));
            else
                RefreshListUI(rid);
        }

        private static void LogDeviceListAdbSnapshot(string rid, List<AdbHelper.AdbDeviceEntry> entries)
        {
            var usbSerials = entries.Where(e => e.IsUsb).Select(e => e.Serial).ToList();
            var tcpSerials = entries.Where(e => !e.IsUsb).Select(e => e.Serial).ToList();
        }

        /// <summary>
        /// Example: a listing with one TCP row and no USB row, while a known device with serial
        /// "ABC" is still USB-online, returns true. Any USB row in the listing, or an empty
        /// listing, returns false.
        /// </summary>
        private bool ShouldRetryAdbForTransientUsbMiss(List<AdbHelper.AdbDeviceEntry> entries)
        {
            var usbCount = entries.Count(e => e.IsUsb);
            var tcpCount = entries.Count(e => !e.IsUsb);
            if (usbCount > 0 || tcpCount == 0)
                return false;

            return _knownDevices.Any(d => d.IsUsbOnline && d.UsbSerial != null && d.UsbSerial.IndexOf(':') < 0);
        }

        private void LogDeviceListKnownState(string rid, string phase)
        {
            foreach (var d in _knownDevices)
            {
            }
        }

        /// <summary>与真实 adb devices 对齐，不受幽灵 TCP ready 标记影响。</summary>
        private bool MergeDevices(string rid, List<AdbHelper.AdbDeviceEntry> entries, List<Tuple<string, string>> wifiMigrations = null)
        {
            bool changed = false;
            var usbSerials = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var tcpSerials = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var e in entries)
            {
                if (e.IsUsb) usbSerials.Add(e.Serial);
                else tcpSerials.Add(e.Serial);
            }

            // 1. 入库与刷新 ADB 表可见设备的元数据（原在线/迁移前记录仍保留，不因本次 snapshot 缺席而删除）
            foreach (var entry in entries)
            {
                if (entry.IsUsb)
                {
                    // USB entries are matched by UsbSerial. TCP entries below are matched by IP,
                    // so one phone seen over both links can briefly have two rows until
                    // de-duplication.
                    var dev = _knownDevices.FirstOrDefault(d => string.Equals(d.UsbSerial, entry.Serial, StringComparison.OrdinalIgnoreCase));
                    if (dev == null)
                    {
                        _knownDevices.Add(new GroupControlDeviceInfo { UsbSerial = entry.Serial, Model = entry.Model, IsUsbOnline = true });
                        changed = true;
                    }
                    else
                    {
                        if (!dev.IsUsbOnline) { dev.IsUsbOnline = true; changed = true; }
                        if (!string.IsNullOrEmpty(entry.Model) && entry.Model != dev.Model) { dev.Model = entry.Model; changed = true; }
                        // 不在此处覆盖 TcpipReady / Ip：listing 中同时存在 USB 与 192.168:5555 很常见（已开 wifi adb）。
                    }
                }
                else
                {
                    var ip = entry.Serial.Split(':')[0];
                    var dev = _knownDevices.FirstOrDefault(d => string.Equals(d.Ip, ip, StringComparison.OrdinalIgnoreCase));
                    if (dev == null)
                    {
                        _knownDevices.Add(new GroupControlDeviceInfo { UsbSerial = entry.Serial, Model = entry.Model, Ip = ip, IsUsbOnline = false, TcpipReady = true });
                        changed = true;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(dev.Ip) || !string.Equals(dev.Ip, ip, StringComparison.OrdinalIgnoreCase)) { dev.Ip = ip; changed = true; }
                        if (!dev.TcpipReady) { dev.TcpipReady = true; changed = true; }
                        if (string.IsNullOrEmpty(dev.Model) && !string.IsNullOrEmpty(entry.Model)) { dev.Model = entry.Model; changed = true; }
                    }
                }
            }

            // 2. 看看那些已经走丢的 USB serial，是不是刚刚被我们抓取、正好变为了无线连接（从而欺骗系统走丢为离线）
            foreach (var dev in _knownDevices)
            {
                // A row that was USB-online but is missing from this listing goes offline here.
                // That is the moment a cable was pulled while Wi-Fi adb may already be up.
                if (dev.IsUsbOnline && !usbSerials.Contains(dev.UsbSerial))
                {
                    dev.IsUsbOnline = false;
                    changed = true;

                    // Wi-Fi 迁移识别：如果发现了与离线这台设备同 IP 的无线 ADB
                    if (!string.IsNullOrEmpty(dev.Ip) && wifiMigrations != null)
                    {
                        // The candidate is built on port 5555 only. A Wi-Fi entry on any other
                        // port is not treated as a migration.
                        var possibleWifiSerial = dev.Ip + ":5555";
                        // 防幽灵：必须自己方才探活过、或明确知道这台已打开 ADB-tcpip，否则很可能是别人的 192.168:5555
                        if (dev.TcpipReady && tcpSerials.Contains(possibleWifiSerial))
                        {
                            // 在正式触发迁移时写入迁移保护窗口
                            MarkWifiMigrationGrace(dev.UsbSerial, 8);
                            wifiMigrations.Add(Tuple.Create(dev.UsbSerial, possibleWifiSerial));
                        }
                    }
                }
            }

            // 3. 清理 adb snapshot 中不再出现的旧记录。
            // 不能按 usbSerials 取交集：TMG-AL00 等两条都在表里的情况下，USB（无 IP）条已存活，
            // Wi-Fi（仅 Ip）条会与之 serial 错配而被误删。必须按「本条是否仍有体现」判断。
            if (entries != null && entries.Count > 0)
            {
                changed = PruneKnownDevicesNotInAdb(rid, entries, wifiMigrations) || changed;
            }

            return changed;
        }

        /// <summary>本条 known 是否仍对应 adb 表里的某一行（USB serial，或 Wi-Fi ip 端口）。</summary>
        private static bool KnownDeviceStillInAdb(GroupControlDeviceInfo dev, HashSet<string> adbSerials)
        {
            if (adbSerials == null || adbSerials.Count == 0)
                return false;

            if (!string.IsNullOrEmpty(dev.UsbSerial) && adbSerials.Contains(dev.UsbSerial))
                return true;

            if (!string.IsNullOrEmpty(dev.Ip) && adbSerials.Contains(dev.Ip + ":5555"))
                return true;

            return false;
        }

        /// <summary>
        /// Expired windows are dropped first. A migration window is then also dropped for any
        /// device already back in the listing, since the listing itself keeps that row visible.
        /// </summary>
        private void CleanupWifiMigrationGrace()
        {
            var now = DateTime.UtcNow;

            // Keys are copied with ToList because removing from a Dictionary while enumerating it
            // throws.
            foreach (var serial in _wifiMigrationGraceUntil.Keys.ToList())
            {
                if (!_wifiMigrationGraceUntil.TryGetValue(serial, out var dt))
                    continue;

                if (dt <= now)
                    _wifiMigrationGraceUntil.Remove(serial);
            }

            foreach (var dev in _knownDevices)
            {
                if (!string.IsNullOrEmpty(dev.UsbSerial) && KnownDeviceStillInAdb(dev, _lastAdbSerials))
                {
                    _wifiMigrationGraceUntil.Remove(dev.UsbSerial);
                }
            }

            foreach (var serial in _tcpipReadyGraceUntil.Keys.ToList())
            {
                if (!_tcpipReadyGraceUntil.TryGetValue(serial, out var dt))
                    continue;

                if (dt <= now)
                    _tcpipReadyGraceUntil.Remove(serial);
            }
        }

        /// <summary>
        /// Overwrites any earlier expiry. Called at 8 seconds from now, a device detected at t gets
        /// protection until t+8 s, even if an older window was longer.
        /// </summary>
        private void MarkWifiMigrationGrace(string usbSerial, int seconds = 8)
        {
            if (string.IsNullOrEmpty(usbSerial))
                return;

            _wifiMigrationGraceUntil[usbSerial] = DateTime.UtcNow.AddSeconds(seconds);
        }

        private bool IsWifiMigrationGraceActive(GroupControlDeviceInfo dev)
        {
            if (dev == null || string.IsNullOrEmpty(dev.UsbSerial))
                return false;

            if (!_wifiMigrationGraceUntil.TryGetValue(dev.UsbSerial, out var dt))
                return false;

            return dt > DateTime.UtcNow;
        }

        private void MarkTcpipReadyGrace(string usbSerial, int seconds = 8)
        {
            if (string.IsNullOrEmpty(usbSerial))
                return;

            _tcpipReadyGraceUntil[usbSerial] = DateTime.UtcNow.AddSeconds(seconds);
        }

        private bool IsTcpipReadyGraceActive(string usbSerial)
        {
            if (string.IsNullOrEmpty(usbSerial))
                return false;

            if (!_tcpipReadyGraceUntil.TryGetValue(usbSerial, out var dt))
                return false;

            return dt > DateTime.UtcNow;
        }

        /// <summary>
        /// Only ever sets TcpipReady to true, and only on USB-online rows that are not TCP-only.
        /// Flags are cleared elsewhere, in PruneKnownDevicesNotInAdb.
        /// </summary>
        private bool SyncUsbTcpipReadyState(string rid)
        {
            bool changed = false;
            foreach (var d in _knownDevices)
            {
                if (d == null || !d.IsUsbOnline || IsTcpOnlyRow(d))
                    continue;

                bool hasWifiCounterpart = HasOnlineWifiCounterpart(d);
                if (!d.TcpipReady && hasWifiCounterpart)
                {
                    d.TcpipReady = true;
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// A Wi-Fi counterpart is accepted from a live tcpip grace window, from the device's own
        /// ip:5555 in the snapshot, or from a listed TCP-only row with the same IP or identity.
        /// </summary>
        private bool HasOnlineWifiCounterpart(GroupControlDeviceInfo usbDev)
        {
            if (usbDev == null || IsTcpOnlyRow(usbDev))
                return false;

            if (IsTcpipReadyGraceActive(usbDev.UsbSerial))
                return true;

            // 用户手动开启 USB Wi‑Fi 调试后，自身 IP 环回会出现 ip:5555（非 TCP-only 行，但应去重为非幽灵）
            if (!string.IsNullOrEmpty(usbDev.Ip) && _lastAdbSerials.Contains(usbDev.Ip + ":5555"))
                return true;

            foreach (var d in _knownDevices)
            {
                if (d == null || ReferenceEquals(d, usbDev) || !IsTcpOnlyRow(d))
                    continue;

                if (!KnownDeviceStillInAdb(d, _lastAdbSerials))
                    continue;

                if (!string.IsNullOrEmpty(usbDev.Ip) && !string.IsNullOrEmpty(d.Ip) &&
                    string.Equals(usbDev.Ip, d.Ip, StringComparison.OrdinalIgnoreCase))
                    return true;

                if (!string.IsNullOrEmpty(usbDev.DeviceIdentity) && !string.IsNullOrEmpty(d.DeviceIdentity) &&
                    string.Equals(usbDev.DeviceIdentity, d.DeviceIdentity, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Removes offline rows that the listing no longer backs. Each guard below keeps a row that
        /// is still listed, mid-migration, in a grace window, tcpip-ready with an IP, or tied to
        /// any projection entry.
        /// </summary>
        private bool PruneKnownDevicesNotInAdb(string rid, List<AdbHelper.AdbDeviceEntry> entries, List<Tuple<string, string>> wifiMigrations)
        {
            var adbSerials = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var e in entries)
            {
                if (!string.IsNullOrEmpty(e.Serial))
                    adbSerials.Add(e.Serial);
            }

            var migrationUsbSerials = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (wifiMigrations != null)
            {
                foreach (var m in wifiMigrations)
                {
                    if (!string.IsNullOrEmpty(m.Item1))
                        migrationUsbSerials.Add(m.Item1);
                }
            }

            bool changed = false;
            // Iterates a copy because rows are removed from _knownDevices inside the loop.
            foreach (var dev in _knownDevices.ToList())
            {
                if (dev.IsUsbOnline)
                    continue;

                // 本轮 adb 表里仍能找到这台设备（含 Wi‑Fi 条带着 USB serial、TCP-only 行）时不得 prune，
                // 否则主表还在显示却已从 _knownDevices 删除。
                if (KnownDeviceStillInAdb(dev, adbSerials))
                    continue;

                if (!string.IsNullOrEmpty(dev.UsbSerial) && migrationUsbSerials.Contains(dev.UsbSerial))
                    continue;

                if (IsWifiMigrationGraceActive(dev))
                    continue;

                // Offline rows that are tcpip-ready and have an IP are kept, so the Ip-clearing
                // branch further down only runs when the IP is missing or the flag is off.
                if (!dev.IsUsbOnline && dev.TcpipReady && !string.IsNullOrEmpty(dev.Ip))
                    continue;

                if (DeviceHasProjectionSlot(dev))
                    continue;

                // A TCP-only row that reaches this point is removed outright. USB rows instead
                // lose their Wi-Fi data first and are then removed because their IP is now empty.
                if (dev.UsbSerial != null && dev.UsbSerial.IndexOf(':') >= 0)
                {
                    _knownDevices.Remove(dev);
                    changed = true;
                    continue;
                }

                if (!string.IsNullOrEmpty(dev.Ip) || dev.TcpipReady)
                {
                    dev.Ip = null;
                    dev.TcpipReady = false;
                    changed = true;
                }

                if (!dev.IsUsbOnline && string.IsNullOrEmpty(dev.Ip))
                {
                    _knownDevices.Remove(dev);
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Rows sharing a DeviceIdentity are merged into one. Rows without an identity are never
        /// grouped.
        /// </summary>
        private bool DeduplicateKnownDevicesByIdentity(string rid)
        {
            var groups = new Dictionary<string, List<GroupControlDeviceInfo>>(StringComparer.OrdinalIgnoreCase);

            foreach (var dev in _knownDevices)
            {
                var identity = dev.DeviceIdentity;
                if (string.IsNullOrWhiteSpace(identity))
                    continue;

                if (!groups.TryGetValue(identity, out var list))
                {
                    list = new List<GroupControlDeviceInfo>();
                    groups[identity] = list;
                }

                list.Add(dev);
            }

            bool changed = false;

            foreach (var kv in groups)
            {
                var list = kv.Value;
                if (list.Count < 2)
                    continue;

                // Ranking: USB-online rows that are not TCP-only first, then non-TCP-only, then
                // rows still in the listing, then rows with a projection entry. OrderByDescending
                // is stable, so ties keep list order.
                var keep = list
                    .OrderByDescending(d => IsTcpOnlyRow(d) || !d.IsUsbOnline ? 0 : 1)
                    .ThenByDescending(d => !IsTcpOnlyRow(d) ? 1 : 0)
                    .ThenByDescending(d => KnownDeviceStillInAdb(d, _lastAdbSerials) ? 1 : 0)
                    .ThenByDescending(d => DeviceHasProjectionSlot(d) ? 1 : 0)
                    .First();

                foreach (var dev in list)
                {
                    if (ReferenceEquals(dev, keep))
                        continue;

                    // If the kept row has no USB serial or is TCP-only, it takes the duplicate's
                    // plain USB serial. This turns the survivor into a USB row that adb can reach
                    // over the cable.
                    if (string.IsNullOrEmpty(keep.UsbSerial) || IsTcpOnlyRow(keep))
                    {
                        if (!string.IsNullOrEmpty(dev.UsbSerial) && !IsTcpOnlyRow(dev))
                            keep.UsbSerial = dev.UsbSerial;
                    }

                    if (dev.IsUsbOnline)
                        keep.IsUsbOnline = true;
                    if (string.IsNullOrEmpty(keep.Model) && !string.IsNullOrEmpty(dev.Model))
                        keep.Model = dev.Model;
                    if (string.IsNullOrEmpty(keep.DeviceName) && !string.IsNullOrEmpty(dev.DeviceName))
                        keep.DeviceName = dev.DeviceName;
                    if (string.IsNullOrEmpty(keep.DeviceIdentity) && !string.IsNullOrEmpty(dev.DeviceIdentity))
                        keep.DeviceIdentity = dev.DeviceIdentity;
                    if (ShouldPreferIpFromDuplicate(keep, dev))
                        keep.Ip = dev.Ip;
                    if (!keep.TcpipReady && dev.TcpipReady)
                        keep.TcpipReady = true;

                    // Removing from _knownDevices is fine here because the loop walks the separate
                    // group list. The dropped serial's migration window goes too, so it cannot
                    // revive a deleted row.
                    _knownDevices.Remove(dev);
                    if (!string.IsNullOrEmpty(dev.UsbSerial))
                        _wifiMigrationGraceUntil.Remove(dev.UsbSerial);
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// 同一 IP 下若同时存在「仍由 ADB 表列出的 TCP 空壳」与「已离线的 USB 旧行」，
        /// 会变成两行（仅名称/图标可能相同）。合并为一行，主键仍用可 connect 的 serial（优先 USB）。
        /// </summary>
        private bool DeduplicateKnownDevicesByIp(string rid)
        {
            var groups = new Dictionary<string, List<GroupControlDeviceInfo>>(StringComparer.OrdinalIgnoreCase);

            foreach (var dev in _knownDevices)
            {
                if (string.IsNullOrWhiteSpace(dev.Ip))
                    continue;

                var key = dev.Ip.Trim();
                if (!groups.TryGetValue(key, out var list))
                {
                    list = new List<GroupControlDeviceInfo>();
                    groups[key] = list;
                }

                list.Add(dev);
            }

            bool changed = false;

            foreach (var kv in groups)
            {
                var list = kv.Value;
                if (list.Count < 2)
                    continue;

                // The first USB-online row with a plain serial wins outright. Otherwise ordering
                // prefers USB-online rows, then plain serials, keeping list order for ties.
                GroupControlDeviceInfo keep = list.FirstOrDefault(d =>
                    d.IsUsbOnline && d.UsbSerial != null && d.UsbSerial.IndexOf(':') < 0);
                if (keep == null)
                {
                    keep = list
                        .OrderByDescending(d => d.IsUsbOnline ? 1 : 0)
                        .ThenByDescending(d => d.UsbSerial != null && d.UsbSerial.IndexOf(':') < 0 ? 1 : 0)
                        .First();
                }

                foreach (var dev in list)
                {
                    if (ReferenceEquals(dev, keep))
                        continue;

                    if (dev.IsUsbOnline)
                        keep.IsUsbOnline = true;
                    if (string.IsNullOrEmpty(keep.Model) && !string.IsNullOrEmpty(dev.Model))
                        keep.Model = dev.Model;
                    if (string.IsNullOrEmpty(keep.DeviceName) && !string.IsNullOrEmpty(dev.DeviceName))
                        keep.DeviceName = dev.DeviceName;
                    if (!keep.TcpipReady && dev.TcpipReady)
                        keep.TcpipReady = true;

                    _knownDevices.Remove(dev);
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// 同一 IP 下合并两行时：若 keep（USB）没有 Wi‑Fi ADB，而另一行（如仍存在的 ip:adb 空壳）可连接，应采纳其 Ip，
        /// 否则 ConnectSingleDevice / EnableWifiTcpip 会用 usb:xxx ：5555 当 Wi‑Fi serial。
        /// 判定参考 <see cref="KnownDeviceStillInAdb"/>（以 ADB 列表中的 ip:5555 为准），而非单独依赖易过时的 TcpipReady 标志。
        /// </summary>
        private bool ShouldPreferIpFromDuplicate(GroupControlDeviceInfo keep, GroupControlDeviceInfo dup)
        {
            if (keep == null || dup == null || string.IsNullOrEmpty(dup.Ip))
                return false;

            if (string.IsNullOrEmpty(keep.Ip))
                return true;

            // dup 的 ip:5555 在 ADB 里存在而 keep 的 ip:5555 不在 → 优先写入 dup 的 Ip
            var keepStillOnAdb = KnownDeviceStillInAdb(new GroupControlDeviceInfo { Ip = keep.Ip }, _lastAdbSerials);
            var dupStillOnAdb = KnownDeviceStillInAdb(new GroupControlDeviceInfo { Ip = dup.Ip }, _lastAdbSerials);
            if (!keepStillOnAdb && dupStillOnAdb)
                return true;

            // 兜底：keep 不是 TCP-only 行而 dup 是 → dup 更可能是可工作的 Wi‑Fi 端点
            if (IsTcpOnlyRow(dup) && !IsTcpOnlyRow(keep))
                return true;

            return false;
        }

        private static bool IsTcpOnlyRow(GroupControlDeviceInfo dev)
        {
            return dev != null &&
                !string.IsNullOrEmpty(dev.UsbSerial) &&
                dev.UsbSerial.IndexOf(':') >= 0;
        }

        // ==================== UI 刷新 ====================

        private void RefreshListUI(string rid = null)
        {
            if (_view != null && !_view.Dispatcher.CheckAccess())
            {
                _view.Dispatcher.BeginInvoke(new Action(() => RefreshListUI(rid)));
                return;
            }

            var list = DeviceListCtl;
            // Without a list control only the counters are updated. The label and connection flags
            // on the known devices stay as they were.
            if (list == null) { UpdateStatus(); return; }
            if (!ReferenceEquals(list.ItemsSource, _deviceListItems))
                list.ItemsSource = _deviceListItems;

            // Clearing the bound collection drops the selection, so the selected device's
            // ActiveSerial is saved here and matched again after the rebuild.
            string selectedSerial = null;
            if (list.SelectedItem is GroupControlDeviceInfo selDev)
                selectedSerial = selDev.ActiveSerial;

            var visible = GetVisibleDevices();
            foreach (var d in visible)
            {
                d.IsMasterUi = !string.IsNullOrEmpty(_hostSerial) && string.Equals(d.ActiveSerial, _hostSerial, StringComparison.OrdinalIgnoreCase);
                d.IsConnected = IsDeviceProjectionConnected(d);
                // Labels are computed for all visible rows before the collection is cleared.
                // BuildResolvedDeviceLabel counts visible rows sharing a base name, so each label
                // sees the full set.
                d.ResolvedLabel = BuildResolvedDeviceLabel(d);
            }

            _deviceListItems.Clear();
            foreach (var d in visible)
                _deviceListItems.Add(d);

            if (!string.IsNullOrEmpty(selectedSerial))
            {
                var restored = _deviceListItems.FirstOrDefault(x => string.Equals(x.ActiveSerial, selectedSerial, StringComparison.OrdinalIgnoreCase));
                if (restored != null) list.SelectedItem = restored;
            }

            UpdateStatus();
        }

        private void UpdateStatus()
        {
            // Total counts visible rows. Connected counts only entries with a surface and a live
            // device, so sessions that are still connecting are not included.
            var visibleCount = GetVisibleDevices().Count;
            var connectedCount = _projections.Count(kv => HasDisplaySurface(kv.Value) && kv.Value.Device != null && kv.Value.Device.IsConnected);
            ClearTopStatus();

            if (_view?.TxtSidebarStatTotal != null)
                _view.TxtSidebarStatTotal.Text = visibleCount.ToString();
            if (_view?.TxtSidebarStatConnected != null)
                _view.TxtSidebarStatConnected.Text = connectedCount.ToString();

            if (_view?.TxtDeviceListCount != null)
                _view.TxtDeviceListCount.Text = string.Format(T("groupControlDeviceListCountFormat"), visibleCount);

            // 只操作UI元素的属性
            if (_view?.TglGroupSync != null)
            {
                if (_groupControlEnabled)
                {
                    // Reports fully synced only when every entry is live. A single entry still
                    // waiting for its first frame keeps the plain syncing tooltip.
                    bool isFullySynced = _projections.Count > 0 && connectedCount == _projections.Count
                        && _projections.Values.All(p => HasDisplaySurface(p) && p.Device != null && p.Device.IsConnected);

                    _view.TglGroupSync.ToolTip = isFullySynced ? T("groupControlSyncingAllOnline") : T("groupControlSyncing");
                }
                else
                {
                    _view.TglGroupSync.ToolTip = T("groupControlSyncDisabled");
                }
            }

            // 刷新颜色：只在 UI 线程改外观，绝不动网络/设备 IO
            if (_view?.TglGroupSync != null)
            {
                if (_groupControlEnabled)
                {
                    _view.TglGroupSync.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xE8, 0xF4, 0xFE));
                    _view.TglGroupSync.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x1F, 0x82, 0xF7));
                }
                else
                {
                    _view.TglGroupSync.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xF3, 0xF4, 0xF6));
                    _view.TglGroupSync.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x9C, 0xA3, 0xAF));
                }
            }
        }

        /// <summary>
        /// A row is visible when it is in the listing, or is offline but tcpip-ready with an IP, or
        /// is inside a migration window. TCP-only rows shadowed by a USB-online row for the same
        /// device are left out.
        /// </summary>
        private List<GroupControlDeviceInfo> GetVisibleDevices()
        {
            return _knownDevices
                .Where(d =>
                    (KnownDeviceStillInAdb(d, _lastAdbSerials) ||
                     (!d.IsUsbOnline && d.TcpipReady && !string.IsNullOrEmpty(d.Ip)) ||
                     IsWifiMigrationGraceActive(d)) &&
                    !ShouldHideTcpOnlyRowFromVisibleList(d))
                .ToList();
        }

        /// <summary>
        /// 同一台机已有在线 USB 行时，不再单独列出 ip:adb 的 TCP-only 旧行，
        /// 避免与 USB 行互相误伤（如重命名会改到 USB serial）。
        /// </summary>
        private bool ShouldHideTcpOnlyRowFromVisibleList(GroupControlDeviceInfo dev)
        {
            if (!IsTcpOnlyRow(dev))
                return false;

            return _knownDevices.Any(usbDev =>
                usbDev != null
                && !ReferenceEquals(usbDev, dev)
                && usbDev.IsUsbOnline
                && !IsTcpOnlyRow(usbDev)
                && IsSameVisibleDevice(usbDev, dev));
        }

        /// <summary>
        /// 只比较明确的设备 identity / Ip，不靠型号或展示名去重。
        /// </summary>
        private static bool IsSameVisibleDevice(GroupControlDeviceInfo usbDev, GroupControlDeviceInfo tcpDev)
        {
            if (usbDev == null || tcpDev == null)
                return false;

            if (!string.IsNullOrEmpty(usbDev.DeviceIdentity) && !string.IsNullOrEmpty(tcpDev.DeviceIdentity) &&
                string.Equals(usbDev.DeviceIdentity, tcpDev.DeviceIdentity, StringComparison.OrdinalIgnoreCase))
                return true;

            if (!string.IsNullOrEmpty(usbDev.Ip) && !string.IsNullOrEmpty(tcpDev.Ip) &&
                string.Equals(usbDev.Ip, tcpDev.Ip, StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        /// <summary>投放状态可能挂在 ActiveSerial、UsbSerial 或 ip:5555 键上，逐一匹配。</summary>
        private bool IsDeviceProjectionConnected(GroupControlDeviceInfo d)
        {
            if (d == null) return false;

            // The second and third lookups are skipped when they would repeat the ActiveSerial
            // key, so each distinct key is checked at most once.
            if (TryProjectionConnected(d.ActiveSerial)) return true;
            if (!string.IsNullOrEmpty(d.UsbSerial) &&
                !string.Equals(d.UsbSerial, d.ActiveSerial, StringComparison.OrdinalIgnoreCase) &&
                TryProjectionConnected(d.UsbSerial))
                return true;

            if (!string.IsNullOrEmpty(d.Ip))
            {
                var wifiSerial = d.Ip + ":5555";
                if (!string.Equals(wifiSerial, d.ActiveSerial, StringComparison.OrdinalIgnoreCase) &&
                    TryProjectionConnected(wifiSerial))
                    return true;
            }

            return false;
        }

        private bool TryProjectionConnected(string serial)
        {
            if (string.IsNullOrEmpty(serial))
                return false;
            return _projections.TryGetValue(serial, out var p) &&
                   HasDisplaySurface(p) &&
                   p.Device != null &&
                   p.Device.IsConnected;
        }

        /// <summary>
        /// Any entry counts, connected or not. A projection that is still connecting therefore
        /// protects its row from pruning and wins ranking ties in the identity merge.
        /// </summary>
        private bool DeviceHasProjectionSlot(GroupControlDeviceInfo dev)
        {
            if (dev == null)
                return false;

            if (!string.IsNullOrEmpty(dev.UsbSerial) && _projections.ContainsKey(dev.UsbSerial))
                return true;

            if (!string.IsNullOrEmpty(dev.Ip) && _projections.ContainsKey(dev.Ip + ":5555"))
                return true;

            var active = dev.ActiveSerial;
            return !string.IsNullOrEmpty(active) && _projections.ContainsKey(active);
        }

        /// <summary>
        /// Serials used by Start All, in visible-list order and after the TCP-only shadow filter.
        /// </summary>
        private List<string> GetAllActiveSerials()
        {
            return GetVisibleDevices().Select(d => d.ActiveSerial).ToList();
        }

        /// <summary>
        /// Precedence: stored device name, then the caller's fallback name, then model, then
        /// ActiveSerial, and an empty string for a null row.
        /// </summary>
        private static string BuildBaseDeviceLabel(GroupControlDeviceInfo dev, string fallbackDeviceName = null)
        {
            if (!string.IsNullOrEmpty(dev?.DeviceName))
                return dev.DeviceName;
            if (!string.IsNullOrEmpty(fallbackDeviceName))
                return fallbackDeviceName;
            if (!string.IsNullOrEmpty(dev?.Model))
                return dev.Model;
            return dev?.ActiveSerial ?? "";
        }

        // 让同名设备在同一会话里稳定使用同一个序号，避免刷新后序号互换。
        private static string GetStableDeviceIdentity(GroupControlDeviceInfo dev)
        {
            if (dev == null)
                return "";

            if (!string.IsNullOrEmpty(dev.UsbSerial))
                return "usb:" + dev.UsbSerial;

            if (!string.IsNullOrEmpty(dev.Ip))
                return "ip:" + dev.Ip;

            if (!string.IsNullOrEmpty(dev.ActiveSerial))
                return "active:" + dev.ActiveSerial;

            return "";
        }

        private int GetOrCreateStableSuffixIndex(string baseLabel, GroupControlDeviceInfo dev)
        {
            if (string.IsNullOrEmpty(baseLabel) || dev == null)
                return 0;

            var identity = GetStableDeviceIdentity(dev);
            if (string.IsNullOrEmpty(identity))
                return 0;

            Dictionary<string, int> assignments;
            if (!_labelSuffixAssignments.TryGetValue(baseLabel, out assignments))
            {
                assignments = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                _labelSuffixAssignments[baseLabel] = assignments;
            }

            int index;
            if (assignments.TryGetValue(identity, out index))
                return index;

            // Numbers grow from the current maximum and are never reused. Example: "Phone" rows A
            // and B get 1 and 2. If A disappears, B keeps 2, and a new third row gets 3.
            index = assignments.Count == 0 ? 1 : assignments.Values.Max() + 1;
            assignments[identity] = index;
            return index;
        }

        private string BuildResolvedDeviceLabel(GroupControlDeviceInfo dev, string fallbackDeviceName = null)
        {
            if (dev == null)
                return fallbackDeviceName ?? "";

            // 先算基础名称，再判断：只有基础名称发生撞名（存在不止 1 条可见记录）时才需要后缀区分
            var baseLabel = BuildBaseDeviceLabel(dev, fallbackDeviceName);
            if (string.IsNullOrEmpty(baseLabel))
                return dev.ActiveSerial ?? "";

            // 复用 GetVisibleDevices() 的过滤统计同名记录数——数量 >= 2 即为撞名，需要后缀区分。
            // 这里不能触发 RefreshListUI()：RefreshListUI 会调用本方法，会形成无限递归。
            var sameBaseVisibleDevices = GetVisibleDevices()
                .Where(x => string.Equals(BuildBaseDeviceLabel(x), baseLabel, StringComparison.OrdinalIgnoreCase))
                .ToList();

            // Example: two visible rows both labelled "Phone" become "Phone 1" and "Phone 2". A
            // single visible "Phone" stays unsuffixed even if an earlier suffix was assigned.
            if (sameBaseVisibleDevices.Count <= 1)
            {
                return baseLabel;
            }

            int suffixIndex = GetOrCreateStableSuffixIndex(baseLabel, dev);
            if (suffixIndex <= 0)
            {
                return baseLabel;
            }

            return baseLabel + " " + suffixIndex.ToString();
        }

        private GroupControlDeviceInfo FindKnownDeviceBySerial(string serial)
        {
            if (string.IsNullOrEmpty(serial))
                return null;

            // First match in list order on either ActiveSerial or UsbSerial, so after
            // de-duplication a device is found by either serial.
            return _knownDevices.FirstOrDefault(d =>
                string.Equals(d.ActiveSerial, serial, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(d.UsbSerial, serial, StringComparison.OrdinalIgnoreCase));
        }

        internal string GetUnifiedDeviceLabel(string serial, string connectedDeviceName = null)
        {
            var dev = FindKnownDeviceBySerial(serial);
            if (dev != null)
            {
                // 设备已经被纳管后，名称以「设备管理页同款」的稳定名称为准：
                // 这样连接页顶栏名称与设备管理页名称一定一致（而不是某次协议/嵌入里闪现的瞬时名）。
                if (string.IsNullOrEmpty(dev.DeviceName) && !string.IsNullOrEmpty(connectedDeviceName))
                {
                    dev.DeviceName = connectedDeviceName;
                    RefreshListUI();
                }

                return BuildResolvedDeviceLabel(dev, connectedDeviceName);
            }

            if (!string.IsNullOrEmpty(connectedDeviceName))
            {
                return connectedDeviceName;
            }

            return serial ?? "";
        }

        internal string GetConnectedDisplayLabel(string serial, string connectedDeviceName = null)
        {
            var unifiedName = GetUnifiedDeviceLabel(serial, connectedDeviceName);
            // The connection type is inferred from the serial alone: a colon means Wi-Fi, anything
            // else USB.
            var connectionPrefix = (!string.IsNullOrEmpty(serial) && serial.IndexOf(':') >= 0)
                ? T("groupControlWifiConnection")
                : T("groupControlUsbConnection");

            if (string.IsNullOrWhiteSpace(unifiedName))
            {
                return connectionPrefix;
            }

            return connectionPrefix + " · " + unifiedName;
        }

        internal void DeviceList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Highlights the help button, shows the positioned bubble, and after 3.2 seconds closes it
        /// and clears each local value. ClearValue lets the button fall back to its style values.
        /// </summary>
        internal void ShowHelpTip()
        {
            if (_view?.BtnHelp == null) return;
            var btn = _view.BtnHelp;
            var bubble = _view.HelpTipBubble;
            btn.BringIntoView();
            btn.Focus();
            System.Windows.Input.Keyboard.Focus(btn);
            var guideColor = System.Windows.Media.Color.FromRgb(0x1F, 0x82, 0xF7);
            btn.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(219, 234, 254));
            btn.Foreground = new System.Windows.Media.SolidColorBrush(guideColor);
            btn.FontWeight = System.Windows.FontWeights.Bold;
            btn.Effect = new DropShadowEffect
            {
                Color = guideColor,
                BlurRadius = 18,
                ShadowDepth = 0,
                Opacity = 0.35
            };
            btn.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
            btn.RenderTransform = new System.Windows.Media.ScaleTransform(1.06, 1.06);
            if (_view.TxtHelpTipBubble != null)
            {
                _view.TxtHelpTipBubble.Text = T("groupControlHelpTip");
            }

            if (bubble != null)
            {
                AdjustHelpTipPopupPosition(btn, bubble);
                bubble.IsOpen = true;
            }

            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3.2) };
            timer.Tick += (s, e) =>
            {
                if (bubble != null) bubble.IsOpen = false;
                btn.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
                btn.ClearValue(System.Windows.Controls.Control.ForegroundProperty);
                btn.ClearValue(System.Windows.Controls.Control.FontWeightProperty);
                btn.ClearValue(UIElement.EffectProperty);
                btn.ClearValue(UIElement.RenderTransformProperty);
                // The timer stops itself from inside its own handler, so the reset runs once.
                timer.Stop();
            };
            timer.Start();
        }

        internal void ShowHelpTipIfNeeded()
        {
            if (!AppSettings.ShowGroupControlHelpTip)
                return;

            if (_view?.BtnHelp == null)
                return;

            // The setting is cleared and saved before the dialog opens, so the guide shows only
            // once, however the modal dialog ends.
            AppSettings.ShowGroupControlHelpTip = false;
            AppSettings.SaveConfig();

            var guideList = new List<GuideModel>
            {
                new GuideModel
                {
                    TotalStep = 1,
                    Step = 1,
                    TipText = T("groupControlHelpTip"),
                    CanDirectClose = true,
                    UserControl = _view.BtnHelp
                }
            };

            var guideWindow = new GuideDialogWindow(_view, guideList);
            guideWindow.ShowDialog();
        }

        private void AdjustHelpTipPopupPosition(System.Windows.Controls.Button btn, System.Windows.Controls.Primitives.Popup bubble)
        {
            if (_view == null || btn == null || bubble == null)
                return;

            // 计算按钮水平中心与边界
            var buttonTopLeft = btn.TranslatePoint(new System.Windows.Point(0, 0), _view);
            var buttonLeft = buttonTopLeft.X;
            var buttonRight = buttonLeft + btn.ActualWidth;
            var buttonCenterX = buttonLeft + btn.ActualWidth * 0.5;

            // 气泡右边缘对齐按钮右边缘，并确保气泡完全在窗口内
            const double gap = 8;         // 左右最小边距
            const double minArrow = 12;   // 箭头距左侧边距
            const double maxArrow = 192;  // 箭头距左侧最大距离（220 - 28）

            var bubbleWidth = 220.0;
            var windowWidth = _view.ActualWidth;

            // 计算候选气泡左边缘：按钮右边缘对齐
            var idealLeft = buttonRight - bubbleWidth;

            // 限制在 [gap, windowWidth - bubbleWidth - gap] 范围内
            var maxLeft = Math.Max(gap, windowWidth - bubbleWidth - gap);
            if (idealLeft < gap) idealLeft = gap;
            if (idealLeft > maxLeft) idealLeft = maxLeft;

            // 设置 popup 水平偏移：将对齐左边缘的 popup 移到 idealLeft
            bubble.HorizontalOffset = idealLeft - buttonLeft;

            // 调整箭头位置：使其指向按钮中心（箭头相对气泡的位置）
            if (_view.HelpTipArrow != null)
            {
                var arrowLeft = buttonCenterX - idealLeft - 8; // 8 为箭头的视觉中心偏移
                if (arrowLeft < minArrow) arrowLeft = minArrow;
                if (arrowLeft > maxArrow) arrowLeft = maxArrow;
                _view.HelpTipArrow.Margin = new Thickness(arrowLeft, 0, 0, -1);
            }
        }

        internal void BtnHelp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show(
                T("groupControlHelpContent"),
                T("groupControlHelp"),
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Information);
        }

        // ==================== 单设备连接 ====================
        internal async Task ConnectSingleDevice(string serial)
        {
            var view = _view;
            if (view == null)
            {
                log.Warn($"[GroupController] connect ignored because ControlCenter is detached, serial={serial}");
                return;
            }

            if (string.IsNullOrEmpty(_serverPath) || !File.Exists(_serverPath))
            {
                if (view.TxtStatus != null)
                    ShowTopStatus(T("groupControlMissingServer"));
                else
                    MessageBoxEx.Show(MessageBoxDiaolog.EnumMessageIcon.Warning, T("groupControlMissingServer"), null, LangEx.Get("ConfirmButton"));
                return;
            }

            // A live entry is only brought forward. One that is still connecting has no surface,
            // so the call returns without doing anything.
            if (_projections.ContainsKey(serial))
            {
                var existing = _projections[serial];
                if (existing.Device != null && existing.Device.IsConnected)
                {
                    if (HasDisplaySurface(existing)) existing.Activate();
                    return;
                }

                // 清掉僵尸条目
                existing.UnwireClosed();
                if (existing.Embedded != null) _view?.RemoveEmbedded(existing.Embedded);
                existing.DisposeProjection();
                _projections.Remove(serial);
            }

            // The limit is checked after the dead entry is removed, so it does not take a slot.
            if (HasReachedGroupProjectionLimit())
            {
                NotifyGroupProjectionLimitReached();
                return;
            }

            var statusDisplay = GetConnectedDisplayLabel(serial);
            if (view.TxtStatus != null)
                ShowTopStatus(string.Format(T("groupControlConnectingFormat"), statusDisplay));

            if (serial.Contains(":"))
            {
                var ip = serial.Split(':')[0];
                int.TryParse(serial.Split(':')[1], out int port);
                if (port <= 0) port = 5555;

                var connectTimeoutMs = 3000;
                bool wifiOk = await Task.Run(() =>
                {
                    try
                    {
                        return AdbHelper.TryConnectTcp(ip, port, connectTimeoutMs);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                });
                if (!wifiOk)
                {
                    if (view.TxtStatus != null)
                        ShowTopStatus(string.Format(T("groupControlConnectFailedFormat"), statusDisplay));
                    log.Warn($"[GroupController] wifi connect quick return failed, serial={serial}, timeoutMs={connectTimeoutMs}");
                    MessageBoxEx.Show(
                        MessageBoxDiaolog.EnumMessageIcon.Warning,
                        string.Format(T("groupControlWifiConnectFailedFormat"), GetUnifiedDeviceLabel(serial)),
                        null,
                        LangEx.Get("ConfirmButton"));
                    return;
                }

                // Short pause after a successful TCP connect before the device session starts
                // using the new transport.
                await Task.Delay(250);
            }

            // ========== 阶段 1：创建 ControlDevice 并填好设置 ==========
            var dev = new ControlDevice(serial);
            dev.Settings = GetScrcpySettings(view);

            var entry = new ProjectionEntry(this, serial) { Device = dev };
            bool surfaceBound = false;

            dev.FirstFrameReceived += (fw, fh) =>
            {
                // Only the first frame binds a surface; later FirstFrameReceived calls return
                // here.
                if (surfaceBound)
                    return;
                surfaceBound = true;

                var dispatcher = GetDispatcher();
                dispatcher.BeginInvoke(new Action(() =>
                {
                    // By the time this posted work runs, the entry may have been closed or
                    // replaced by a newer attempt under the same serial. The reference check makes
                    // this orphaned device dispose itself instead of attaching to someone else's
                    // entry.
                    if (!_projections.TryGetValue(serial, out var curEntry) || !ReferenceEquals(curEntry, entry))
                    {
                        try
                        {
                            dev.Dispose();
                        }
                        catch { }
                        return;
                    }

                    var host = _view;
                    if (host == null)
                    {
                        try
                        {
                            dev.Dispose();
                        }
                        catch { }
                        return;
                    }

                    ControlDeviceView newView = null;

                    try
                    {
                        newView = host.AllocateEmbedded(serial);
                        // If the view refuses the device, the view, the entry and the device are
                        // all removed, so no entry without a surface is left counting toward the
                        // limit.
                        if (!newView.AttachConnectedDevice(dev))
                        {
                            host.RemoveEmbedded(newView);
                            _projections.Remove(serial);
                            try
                            {
                                dev.Dispose();
                            }
                            catch { }
                            if (host.TxtStatus != null)
                                ShowTopStatus(string.Format(T("groupControlSurfaceFailedFormat"), statusDisplay));
                            RefreshListUI();
                            return;
                        }

                        // The surface is set before WireClosed, because WireClosed hooks whichever
                        // surface is present.
                        curEntry.Embedded = newView;
                        curEntry.WireClosed();
                        UpdateGroupControlSessionMaxProjectionCount();
                        NotifyFirstProjectionStartedIfNeeded();
                    }
                    catch (Exception ex)
                    {
                        log.Error($"[GroupController] first-frame UI failed, serial={serial}, err={ex}");
                        if (newView != null)
                        {
                            try
                            {
                                _view?.RemoveEmbedded(newView);
                            }
                            catch { }
                        }
                        _projections.Remove(serial);
                        try
                        {
                            dev.Dispose();
                        }
                        catch { }
                        RefreshListUI();
                        return;
                    }

                    RefreshListUI();
                }));
            };

            // Registered before ConnectAsync, so the first-frame handler can find it and the limit
            // counts the pending session. AllocPort gives each attempt its own server port.
            _projections[serial] = entry;
            int serverPort = AllocPort();
            bool ok = await dev.ConnectAsync(_serverPath, serverPort, _serverVersion);
            if (!ok)
            {
                // A failed connect removes the entry that was registered above, unless a newer
                // attempt has replaced it under the same serial. This means a failed attempt never
                // counts toward the 20-projection limit.
                if (_projections.TryGetValue(serial, out var curEntry) && ReferenceEquals(curEntry, entry))
                    _projections.Remove(serial);
                log.Error($"[GroupController] connect failed, serial={serial}, err={dev.LastError}");
                if (_view?.TxtStatus != null)
                    ShowTopStatus(string.Format(T("groupControlConnectFailedFormat"), statusDisplay));
                try
                {
                    dev.Dispose();
                }
                catch { }
                RefreshListUI();
                return;
            }

            _running = true;
            RefreshListUI();
        }

        private void NotifyFirstProjectionStartedIfNeeded()
        {
            if (_firstProjectionNotified) return;
            _firstProjectionNotified = true;
            // Handler exceptions are swallowed so subscriber errors cannot break the projection
            // that triggered the event.
            try { FirstProjectionStarted?.Invoke(); } catch { }
        }

        private void NotifyAllProjectionsStoppedIfNeeded()
        {
            // Any remaining entry returns early. Otherwise the event is raised on every call,
            // including a StopAllDevices run on an already empty dictionary.
            if (_projections.Count > 0) return;
            _running = false;
            if (_firstProjectionNotified) _firstProjectionNotified = false;
            try { AllProjectionsStopped?.Invoke(); } catch { }
        }

        private ScrcpySettings GetScrcpySettings(ControlCenter view = null)
        {
            view = view ?? _view;
            if (view == null)
            {
                // Without a host view, default settings are used instead of reading the combo
                // boxes.
                return ScrcpySettings.CreateDefaultProjection(30);
            }

            var cfg = new ScrcpySettings();

            // 分辨率
            if (view.CmbResolution?.SelectedItem is ComboBoxItem resItem &&
                int.TryParse(resItem.Tag.ToString(), out int maxSize))
            {
                cfg.MaxSize = maxSize;
            }

            // 帧率
            if (view.CmbFps?.SelectedItem is ComboBoxItem fpsItem &&
                int.TryParse(fpsItem.Tag.ToString(), out int fps) && fps > 0)
            {
                cfg.MaxFps = fps;
            }

            // 码率
            if (view.CmbBitrate?.SelectedItem is ComboBoxItem bitrateItem &&
                int.TryParse(bitrateItem.Tag.ToString(), out int bitrate) && bitrate > 0)
            {
                cfg.VideoBitRate = bitrate;
            }

            // 音频转发
            cfg.AudioEnabled = view.ChkAudio != null && view.ChkAudio.IsChecked == true;

            return cfg;
        }

        /// <summary>画面关闭回调</summary>
        internal void OnProjectionClosed(string serial)
        {
            // Posted to the dispatcher because the close event may be raised off the UI thread.
            // The TryGetValue check makes a repeated or late close do nothing.
            GetDispatcher().BeginInvoke(new Action(() =>
            {
                if (!_projections.TryGetValue(serial, out var entry)) return;
                entry.UnwireClosed();
                _projections.Remove(serial);

                if (entry.Embedded != null) _view?.RemoveEmbedded(entry.Embedded);
                // Losing the host device's projection clears the host serial, so broadcasts stop
                // until a new master is chosen.
                if (string.Equals(serial, _hostSerial, StringComparison.OrdinalIgnoreCase)) _hostSerial = null;

                if (entry.Window != null)
                {
                    try { entry.Window.Close(); } catch { }
                }

                if (_projections.Count == 0) NotifyAllProjectionsStoppedIfNeeded();
                RefreshListUI();
            }));
        }

        internal async void DeviceList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var list = sender as ListBox ?? DeviceListCtl;
            if (!(list?.SelectedItem is GroupControlDeviceInfo dev)) return;

            await ConnectSingleDevice(dev.ActiveSerial);
        }

        internal async Task EnableWifiTcpipForDevice(GroupControlDeviceInfo dev)
        {
            // IsTcpipBusy blocks a second run for the same row while this one is awaiting. The
            // finally block clears it on every exit path.
            if (dev == null || !dev.CanEnableWifiTcpip || dev.IsTcpipBusy)
                return;

            dev.IsTcpipBusy = true;
            try
            {
                var usbSerial = dev.UsbSerial;
                var host = dev.Ip;
                var displayName = GetDeviceListDisplayName(dev);

                if (string.IsNullOrEmpty(host))
                {
                    try
                    {
                        // The IP is looked up before enabling tcpip and again afterwards if the
                        // first lookup failed. Only a missing IP after both attempts aborts.
                        host = await Task.Run(() => AdbHelper.GetDeviceIp(usbSerial));
                    }
                    catch { }
                }

                var tcpipTimeoutMs = 2500;
                var okTcpip = await Task.Run(() =>
                {
                    try
                    {
                        return AdbHelper.TryStartTcpip(usbSerial, 5555, tcpipTimeoutMs);
                    }
                    catch
                    {
                        return false;
                    }
                });

                if (!okTcpip)
                {
                    log.Warn($"[GroupController] enable wireless debug failed at tcpip step, serial={usbSerial}, timeoutMs={tcpipTimeoutMs}");
                    MessageBoxEx.Show(
                        MessageBoxDiaolog.EnumMessageIcon.Warning,
                        string.Format(T("groupControlEnableWifiTcpipFailedFormat"), displayName),
                        null,
                        LangEx.Get("ConfirmButton"));
                    return;
                }

                if (string.IsNullOrEmpty(host))
                {
                    try
                    {
                        host = await Task.Run(() => AdbHelper.GetDeviceIp(usbSerial));
                    }
                    catch { }
                }

                if (string.IsNullOrEmpty(host))
                {
                    log.Warn($"[GroupController] enable wireless debug failed because device ip is unavailable, serial={usbSerial}");
                    MessageBoxEx.Show(
                        MessageBoxDiaolog.EnumMessageIcon.Warning,
                        string.Format(T("groupControlEnableWifiTcpipFailedFormat"), displayName),
                        null,
                        LangEx.Get("ConfirmButton"));
                    return;
                }

                // Marks the row tcpip-ready with the IP and opens an 8-second grace window, so
                // HasOnlineWifiCounterpart treats it as having Wi-Fi before adb lists it.
                var currentDev = FindKnownDeviceBySerial(usbSerial) ?? dev;
                currentDev.TcpipReady = true;
                currentDev.Ip = host;
                MarkTcpipReadyGrace(usbSerial, 8);
                RefreshListUI();

                bool connectOk = false;
                await Task.Delay(300);
                connectOk = await Task.Run(() =>
                {
                    try
                    {
                        return AdbHelper.TryConnectTcp(host, 5555, 2200);
                    }
                    catch { return false; }
                });

                // After the full refresh the row is looked up again, because de-duplication may
                // have replaced the object. Ready and IP are written again in case pruning cleared
                // them.
                await RefreshDeviceListAsync();
                currentDev = FindKnownDeviceBySerial(usbSerial) ?? currentDev;
                currentDev.TcpipReady = true;
                currentDev.Ip = host;
                // A failed Wi-Fi connect only skips renewing the grace window. The success message
                // below is still shown.
                if (connectOk)
                    MarkTcpipReadyGrace(usbSerial, 8);
                RefreshListUI();
                ScheduleRefresh();

                log.Info($"[GroupController] enable wireless debug success, serial={usbSerial}, connectOk={connectOk}");

                MessageBoxEx.Show(
                    MessageBoxDiaolog.EnumMessageIcon.OK,
                    string.Format(T("groupControlEnableWifiTcpipSuccessFormat"), displayName),
                    null,
                    LangEx.Get("ConfirmButton"));
            }
            finally
            {
                dev.IsTcpipBusy = false;
                RefreshListUI();
            }
        }

        private static string GetDeviceListDisplayName(GroupControlDeviceInfo dev)
        {
            if (dev == null)
                return string.Empty;

            if (!string.IsNullOrWhiteSpace(dev.ResolvedLabel))
                return dev.ResolvedLabel;

            if (!string.IsNullOrWhiteSpace(dev.DeviceName))
                return dev.DeviceName;

            if (!string.IsNullOrWhiteSpace(dev.Model))
                return dev.Model;

            return dev.ActiveSerial ?? string.Empty;
        }

        /// <summary>
        /// The entry is unwired and removed before teardown, so close events fired by the teardown
        /// find nothing in OnProjectionClosed. This method neither refreshes the UI nor raises the
        /// stopped event; callers do that.
        /// </summary>
        private void DisconnectDevice(string serial)
        {
            if (string.IsNullOrEmpty(serial)) return;
            if (!_projections.TryGetValue(serial, out var entry)) return;

            entry.UnwireClosed();
            _projections.Remove(serial);

            if (entry.Embedded != null)
            {
                _view?.RemoveEmbedded(entry.Embedded);
                entry.Embedded.SilentDisconnect();
            }
            if (entry.Window != null)
            {
                try
                {
                    entry.Window.Disconnect();
                    entry.Window.Close();
                }
                catch { }
            }
            // The device is disposed directly only when the entry never got a surface, for example
            // a session that was still connecting.
            if (!HasDisplaySurface(entry) && entry.Device != null)
            {
                try { entry.Device.Dispose(); } catch { }
            }

            if (string.Equals(serial, _hostSerial, StringComparison.OrdinalIgnoreCase)) _hostSerial = null;
        }

        private async Task MigrateToWifi(string usbSerial, string wifiSerial)
        {
            // IME state is copied from the USB session before it is closed. The projection is then
            // rebuilt under the Wi-Fi serial as a new entry.
            AdbHelper.CopyImeState(usbSerial, wifiSerial);
            DisconnectDevice(usbSerial);
            await ConnectSingleDevice(wifiSerial);
        }

        // ==================== 组控制 ====================

        internal async void BtnStartAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var visible = GetVisibleDevices();
            if (visible.Count == 0)
            {
                MessageBoxEx.Show(MessageBoxDiaolog.EnumMessageIcon.Warning, T("groupControlNoOnlineDevices"), null, LangEx.Get("ConfirmButton"));
                return;
            }

            if (_view?.BtnStartAll != null)
                _view.BtnStartAll.IsEnabled = false;

            _running = true;
            var serials = GetAllActiveSerials();
            if (_view?.TxtStatus != null)
                ShowTopStatus(T("groupControlStartingAll"));

            // Connections run one after another, each awaited. The limit is checked before each
            // one, and a live entry is skipped without using a new attempt.
            foreach (var serial in serials)
            {
                if (HasReachedGroupProjectionLimit())
                {
                    NotifyGroupProjectionLimitReached();
                    break;
                }

                if (_projections.ContainsKey(serial))
                {
                    var entry = _projections[serial];
                    if (entry.Device != null && entry.Device.IsConnected)
                        continue;
                }
                await ConnectSingleDevice(serial);
            }
            if (_view?.BtnStartAll != null)
                _view.BtnStartAll.IsEnabled = true;
            RefreshListUI();
        }

        private void StopAllDevices()
        {
            _hostSerial = null;
            // The snapshot is taken and the dictionary cleared first, so close events raised
            // during teardown find nothing to remove.
            var all = _projections.Values.ToList();
            _projections.Clear();
            foreach (var entry in all)
            {
                entry.UnwireClosed();
                if (entry.Embedded != null)
                {
                    _view?.RemoveEmbedded(entry.Embedded);
                    entry.Embedded.SilentDisconnect();
                }
                if (entry.Window != null)
                {
                    try
                    {
                        entry.Window.Disconnect();
                        entry.Window.Close();
                    }
                    catch { }
                }
                if (!HasDisplaySurface(entry) && entry.Device != null)
                {
                    try { entry.Device.Dispose(); } catch { }
                }
            }
            // After the individual removals, any embedded views still held by the host are cleared
            // as well.
            _view?.ClearAllEmbeds();
            NotifyAllProjectionsStoppedIfNeeded();
            RefreshListUI();
        }

        internal void BtnStopAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            StopAllDevices();
        }

        /// <summary>
        /// Returns a device only when sync is on and the host serial maps to a live entry with a
        /// surface.
        /// </summary>
        private ControlDevice GetHostDevice()
        {
            if (!_groupControlEnabled)
                return null;
            if (string.IsNullOrEmpty(_hostSerial)) return null;
            if (!_projections.TryGetValue(_hostSerial, out var entry)) return null;
            if (!HasDisplaySurface(entry) || entry.Device == null || !entry.Device.IsConnected) return null;
            return entry.Device;
        }

        /// <summary>
        /// Every live projection except the one keyed by the host serial. An empty list is returned
        /// while sync is off.
        /// </summary>
        private List<ControlDevice> GetSlaveDevices()
        {
            if (!_groupControlEnabled)
                return new List<ControlDevice>();

            return _projections
                .Where(kv => HasDisplaySurface(kv.Value) &&
                             kv.Value.Device != null &&
                             kv.Value.Device.IsConnected &&
                             !string.Equals(kv.Key, _hostSerial, StringComparison.OrdinalIgnoreCase))
                .Select(kv => kv.Value.Device)
                .ToList();
        }

        internal void BroadcastTouchToSlavesIfSync(ControlDevice source, AndroidMotionEventAction action, int x, int y, float pressure, uint actionButton, uint buttons)
        {
            if (!_groupControlEnabled || source == null) return;
            var host = GetHostDevice();
            // Only events coming from the current host device are forwarded. Events from a slave's
            // own window are never rebroadcast.
            if (host == null || !ReferenceEquals(source, host)) return;
            // The host frame size is passed along with the coordinates so each target can rescale
            // them to its own screen. A zero size, before the first frame, sends nothing.
            int w = source.FrameWidth, h = source.FrameHeight;
            if (w <= 0 || h <= 0) return;
            foreach (var d in GetSlaveDevices())
            {
                if (d == null || !d.IsConnected) continue;
                // Each target is sent to in its own try, so one failing device does not stop
                // delivery to the rest.
                try { d.SendTouchScaled(action, x, y, w, h, pressure, actionButton, buttons); } catch { }
            }
        }

        internal void BroadcastScrollToSlavesIfSync(ControlDevice source, int x, int y, short hScroll, short vScroll, uint buttons)
        {
            if (!_groupControlEnabled || source == null) return;
            var host = GetHostDevice();
            if (host == null || !ReferenceEquals(source, host)) return;
            int w = source.FrameWidth, h = source.FrameHeight;
            if (w <= 0 || h <= 0) return;
            foreach (var d in GetSlaveDevices())
            {
                if (d == null || !d.IsConnected) continue;
                try { d.SendScrollScaled(x, y, w, h, hScroll, vScroll, buttons); } catch { }
            }
        }

        internal void BroadcastKeycodeToSlavesIfSync(ControlDevice source, AndroidKeyEventAction action, int keycode, int repeat, int metastate)
        {
            if (!_groupControlEnabled || source == null) return;
            var host = GetHostDevice();
            if (host == null || !ReferenceEquals(source, host)) return;
            foreach (var d in GetSlaveDevices())
            {
                if (d == null || !d.IsConnected) continue;
                try { d.SendKeycode(action, keycode, repeat, metastate); } catch { }
            }
        }

        internal void BroadcastCommittedTextToSlavesIfSync(ControlDevice source, string text)
        {
            if (!_groupControlEnabled || source == null || string.IsNullOrEmpty(text)) return;
            var host = GetHostDevice();
            if (host == null || !ReferenceEquals(source, host)) return;
            foreach (var d in GetSlaveDevices())
            {
                if (d == null || !d.IsConnected) continue;
                // Text is sent through AdbHelper for each target device rather than through the
                // device's own send methods.
                try { AdbHelper.SendCommittedText(d, text); } catch { }
            }
        }

        internal void BroadcastClipboardToSlavesIfSync(ControlDevice source, string text, bool paste)
        {
            if (!_groupControlEnabled || source == null || string.IsNullOrEmpty(text)) return;
            var host = GetHostDevice();
            if (host == null || !ReferenceEquals(source, host)) return;
            foreach (var d in GetSlaveDevices())
            {
                if (d == null || !d.IsConnected) continue;
                try { d.SetClipboard(text, paste); } catch { }
            }
        }

        internal void TglGroupSync_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            // A sender that is not a ToggleButton turns sync off. When sync is turned off the host
            // serial is kept, but GetHostDevice returns null until sync is turned back on.
            _groupControlEnabled = sender is System.Windows.Controls.Primitives.ToggleButton btn && btn.IsChecked == true;
            if (_groupControlEnabled)
            {
                // On enable, the view's current master is adopted if it has one. Otherwise any
                // earlier host serial stays in use.
                var hostSerial = _view != null ? _view.CurrentMasterSerial : null;
                if (!string.IsNullOrEmpty(hostSerial))
                    _hostSerial = hostSerial;
            }
            RefreshListUI();
        }

        internal void OnMasterSwapped(string newMasterSerial)
        {
            _hostSerial = newMasterSerial;
            RefreshListUI();
        }

        internal void DisconnectEmbedBySerial(string serial)
        {
            if (string.IsNullOrEmpty(serial))
                return;

            DisconnectDevice(serial);
            RefreshListUI();

            // DisconnectDevice does not raise the stopped event itself, so it is raised here when
            // the last projection goes.
            if (_projections.Count == 0)
                NotifyAllProjectionsStoppedIfNeeded();
        }

        #region 体验期到期处理: 强制断开 + 关闭 ControlCenter

        /// <summary>
        /// 体验期到期时停止全部投屏，并关闭 ControlCenter 窗口。
        /// </summary>
        public void ForceStopAndCloseByTrialTimeout()
        {
            // Posted to the dispatcher, so it can be called from any thread. Projections are
            // stopped before the window is closed.
            GetDispatcher().BeginInvoke(new Action(() =>
            {
                StopAllDevices();
                if (_view != null)
                {
                    try
                    {
                        _view.Close();
                    }
                    catch { }
                }
            }));
        }
        #endregion


        /// <summary>
        /// Sends key down and then key up for the key to every live projection, the host included,
        /// whether or not sync is on. The sends run in parallel on the thread pool, and the method
        /// returns before they finish.
        /// </summary>
        public void SendKeyToAll(int keyCode)
        {
            var devices = GetAllDevices();
            if (devices.Count > 0)
            {
                // 转开后台线程，防止 Parallel.ForEach 阻塞 UI
                System.Threading.Tasks.Task.Run(() =>
                {
                    System.Threading.Tasks.Parallel.ForEach(devices, d =>
                    {
                        try
                        {
                            d.SendKeycode(AndroidKeyEventAction.Down, keyCode, 0, 0);
                            d.SendKeycode(AndroidKeyEventAction.Up, keyCode, 0, 0);
                        }
                        catch { }
                    });
                });
            }
            else
            {
                MessageBoxEx.Show(MessageBoxDiaolog.EnumMessageIcon.Warning, T("groupControlNoConnectedDevices"), null, LangEx.Get("ConfirmButton"));
            }
        }

    }
}
