/*
 * Hosts the group-control window. One embedded device view sits in MasterHost as the master, and
 * the others sit in SlaveEmbeds, which is shown by SlavesItems. GroupMirrorMgr.Instance creates
 * and removes views through AllocateEmbedded and RemoveEmbedded. Each view raises set-master,
 * disconnect and select requests, which this window turns into swaps, manager calls or selection
 * highlights. Every change of master goes through SyncMasterHeaderSubscription so the header
 * follows the master's Caption, and most changes are reported with OnMasterSwapped. Bitrate,
 * resolution, fps and audio choices are loaded from AppSettings on Loaded and saved back whenever
 * one of those controls changes.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenvitor.ZalveTec.Localization;

namespace Zenvitor.ZalveTec.GroupControl
{
    public partial class ControlCenter : Window
    {
        // ---------- Embedded master / slaves ----------
        public readonly ObservableCollection<ControlDeviceView> SlaveEmbeds = new();
        /// <summary>
        /// The view shown in MasterHost. It is taken out of SlaveEmbeds whenever it becomes master,
        /// and it is null when no device is embedded.
        /// </summary>
        private ControlDeviceView? _masterEmbed;
        /// <summary>
        /// The view whose PropertyChanged this window currently listens to. It is kept separately
        /// from _masterEmbed so the handler can still be removed from the old master after
        /// _masterEmbed has moved on.
        /// </summary>
        private ControlDeviceView? _masterHeaderSubscribed;

        private bool _sidebarCollapsed;
        /// <summary>
        /// True while ApplySavedGroupSettings writes stored values into the controls, so their
        /// Changed events don't save those same values straight back.
        /// </summary>
        private bool _loadingGroupSettings;

        public ControlCenter()
        {
            InitializeComponent();
            // Sets WindowStartupLocation to Manual there before the window is shown, so the
            // computed Left and Top take effect.
            ApplyInitialWindowBounds();
            SlavesItems.ItemsSource = SlaveEmbeds;
            Loaded += ControlCenter_Loaded;
            // Unregisters the window from the manager when it closes, pairing with Attach in the
            // Loaded handler.
            Closing += (s, e) => { GroupMirrorMgr.Instance.Detach(this); };
        }

        /// <summary>
        /// 最小尺寸为工作区 60%；初始按屏幕宽 80% 取 16:9，高度不超过屏幕 80%，并居中。
        /// </summary>
        private void ApplyInitialWindowBounds()
        {
            var area = SystemParameters.WorkArea;
            MinWidth = area.Width * 0.6;
            MinHeight = area.Height * 0.6;

            // 先按屏幕宽度 80% 算 16:9，并保证高度不超过屏幕 80%
            double totalW = area.Width * 0.8;
            double totalH = area.Height * 0.8;
            // Example: a 1920x1040 work area gives totalW 1536 and h 864. That is above totalH
            // 832, so h becomes 832 and w becomes 832*16/9 ≈ 1479.1.
            double w = totalW;
            double h = w * 9.0 / 16.0;
            if (h > totalH)
            {
                h = totalH;
                w = h * 16.0 / 9.0;
            }

            Width = w;
            Height = h;
            WindowStartupLocation = WindowStartupLocation.Manual;
            // Centering adds the work area's own offset, so a taskbar on the left or top shifts
            // the window with it. With the example above, Left is area.Left + (1920 − 1479.1)/2 ≈
            // area.Left + 220.4.
            Left = area.Left + (area.Width - w) / 2.0;
            Top = area.Top + (area.Height - h) / 2.0;
        }

        private async void ControlCenter_Loaded(object sender, RoutedEventArgs e)
        {
            // 界面组件初始化：恢复设置（不触发实际应用）、注册 UI、激活 MasterHeader 订阅
            ApplySavedGroupSettings();
            // Shows the empty header state, because no master has been embedded yet at this point.
            UpdateMasterHeaderDisplay();
            var mgr = GroupMirrorMgr.Instance;
            // 统一 core 初始化
            mgr.EnsureGroupControlCoreReady();
            mgr.Attach(this);
            SyncToggleIcon();
            // 窗口已 Layout 完成，再尝试弹 tooltip（首次启动提示）
            Dispatcher.BeginInvoke(new Action(mgr.ShowHelpTipIfNeeded),
                                   System.Windows.Threading.DispatcherPriority.Loaded);
            // 刷新设备列表
            await mgr.RefreshDeviceListAsync();
        }

        // ---------- 嵌入卡片管理（由 GroupMirrorMgr 调用）----------
        public ControlDeviceView AllocateEmbedded(string serial)
        {
            // A view allocated while no master exists becomes the master. Every later view becomes
            // a slave appended to the end of SlaveEmbeds.
            var view = new ControlDeviceView(serial);
            WireEmbedEvents(view);

            if (_masterEmbed == null)
            {
                _masterEmbed = view;
                view.ApplyMasterMode();
                MasterHost.Content = view;
                SyncMasterHeaderSubscription();
                GroupMirrorMgr.Instance.OnMasterSwapped(serial);
            }
            else
            {
                var total = MasterHost.ActualHeight;
                // A slave is given half the master host's current height, rounded down; a
                // 731-pixel host gives 365. If the host measures 100 or less, for example before
                // layout, 300 is used.
                var slaveH = total > 100 ? Math.Floor(total / 2) : 300d;
                view.ApplySlaveMode(slaveH);
                SlaveEmbeds.Add(view);
            }
            UpdateSlavesHeader();
            return view;
        }

        /// <summary>
        /// Every handler wired here is removed again in UnwireEmbedEvents, which RemoveEmbedded and
        /// ClearAllEmbeds call.
        /// </summary>
        private void WireEmbedEvents(ControlDeviceView v)
        {
            v.RequestSetMaster += OnEmbedRequestMaster;
            v.RequestDisconnect += OnEmbedRequestDisconnect;
            v.RequestSelect += OnEmbedRequestSelect;
        }
        private void UnwireEmbedEvents(ControlDeviceView? v)
        {
            if (v == null) return;
            v.RequestSetMaster -= OnEmbedRequestMaster;
            v.RequestDisconnect -= OnEmbedRequestDisconnect;
            v.RequestSelect -= OnEmbedRequestSelect;
        }

        /// <summary>
        /// Swaps a slave into the master slot. The target leaves SlaveEmbeds, and the old master
        /// leaves MasterHost before the new one goes in. The old master is then resized as a slave
        /// and placed first in the list. A request from the current master itself is ignored.
        /// </summary>
        private void OnEmbedRequestMaster(ControlDeviceView slave)
        {
            if (slave == null || slave == _masterEmbed) return;

            var oldMaster = _masterEmbed;
            // 先从右侧列表摘出目标
            SlaveEmbeds.Remove(slave);
            // 先清空主宿主，让旧 master 脱离视觉树
            if (oldMaster != null) MasterHost.Content = null;

            _masterEmbed = slave;
            slave.ApplyMasterMode();
            MasterHost.Content = slave;

            if (oldMaster != null)
            {
                // The height is read after the new master is placed, using the same half-height
                // rule as AllocateEmbedded.
                var total = MasterHost.ActualHeight;
                var slaveH = total > 100 ? Math.Floor(total / 2) : 300d;
                oldMaster.ApplySlaveMode(slaveH);
                SlaveEmbeds.Insert(0, oldMaster);
            }

            UpdateSlavesHeader();
            SyncMasterHeaderSubscription();
            GroupMirrorMgr.Instance.OnMasterSwapped(slave.Serial);
        }

        /// <summary>
        /// Only asks the manager to disconnect by serial; no view is removed here.
        /// </summary>
        private void OnEmbedRequestDisconnect(ControlDeviceView v)
        {
            if (v == null) return;
            GroupMirrorMgr.Instance.DisconnectEmbedBySerial(v.Serial);
        }

        private void OnEmbedRequestSelect(ControlDeviceView v)
        {
            if (v == null) return;
            SelectSerial(v.Serial);
        }

        /// <summary>
        /// Events are unwired first so the removed view can no longer raise requests into this
        /// window. Removing the master promotes the first slave, while removing a slave only drops
        /// it from the list.
        /// </summary>
        public void RemoveEmbedded(ControlDeviceView v)
        {
            if (v == null) return;
            UnwireEmbedEvents(v);
            if (_masterEmbed == v)
            {
                // 先清空显示，再退场；下游 PromoteFirstSlaveToMaster 会给下一个接管
                MasterHost.Content = null;
                _masterEmbed = null;
                PromoteFirstSlaveToMaster();
            }
            else
            {
                SlaveEmbeds.Remove(v);
            }
            UpdateSlavesHeader();
        }

        /// <summary>
        /// With no slaves left, the header subscription is cleared and the manager is told there is
        /// no master by passing null. Otherwise SlaveEmbeds[0] takes over, which is either the
        /// earliest-added slave or the most recently demoted master.
        /// </summary>
        private void PromoteFirstSlaveToMaster()
        {
            if (SlaveEmbeds.Count == 0)
            {
                SyncMasterHeaderSubscription();
                GroupMirrorMgr.Instance.OnMasterSwapped(null);
                return;
            }
            var next = SlaveEmbeds[0];
            SlaveEmbeds.RemoveAt(0);
            _masterEmbed = next;
            next.ApplyMasterMode();
            MasterHost.Content = next;
            SyncMasterHeaderSubscription();
            GroupMirrorMgr.Instance.OnMasterSwapped(next.Serial);
        }

        /// <summary>全量重置</summary>
        public void ClearAllEmbeds()
        {
            // _masterEmbed is nulled before SyncMasterHeaderSubscription, so that call only
            // unsubscribes and shows the empty header. Unlike PromoteFirstSlaveToMaster, this path
            // does not call OnMasterSwapped.
            if (_masterEmbed != null) UnwireEmbedEvents(_masterEmbed);
            foreach (var v in SlaveEmbeds) UnwireEmbedEvents(v);
            MasterHost.Content = null;
            _masterEmbed = null;
            SyncMasterHeaderSubscription();
            SlaveEmbeds.Clear();
            UpdateSlavesHeader();
        }

        /// <summary>
        /// Null when no master is embedded.
        /// </summary>
        public string? CurrentMasterSerial => _masterEmbed?.Serial;

        // ---------- 视觉激活（双向同步：列表 / 嵌入） ----------
        private void SelectSerial(string serial)
        {
            // A null or empty serial clears highlighting on every view and leaves the list
            // selection alone.
            if (string.IsNullOrEmpty(serial)) { ApplyEmbedSelection(null); return; }
            // 反向同步到左侧 ListBox 的 SelectedItem
            if (DeviceList != null)
            {
                // Matches a row by either its ActiveSerial or its UsbSerial, ignoring case, so a
                // view keyed by either serial finds its list row.
                var hit = DeviceList.Items.OfType<GroupControlDeviceInfo>()
                    .FirstOrDefault(x => string.Equals(x.ActiveSerial, serial, StringComparison.OrdinalIgnoreCase) ||
                                         string.Equals(x.UsbSerial, serial, StringComparison.OrdinalIgnoreCase));
                if (hit != null && DeviceList.SelectedItem != hit)
                    DeviceList.SelectedItem = hit;
            }
            // Highlighting uses the serial that was requested, even when the matching row was
            // found through its UsbSerial.
            ApplyEmbedSelection(serial);
        }

        /// <summary>
        /// Marks exactly the views whose Serial equals the given one (ignoring case) as selected
        /// and unmarks all others. A null or empty serial unmarks every view.
        /// </summary>
        private void ApplyEmbedSelection(string? serial)
        {
            if (_masterEmbed != null)
                _masterEmbed.IsSelected = !string.IsNullOrEmpty(serial) && string.Equals(_masterEmbed.Serial, serial, StringComparison.OrdinalIgnoreCase);
            foreach (var s in SlaveEmbeds)
            {
                if (s == null) continue;
                s.IsSelected = !string.IsNullOrEmpty(serial) && string.Equals(s.Serial, serial, StringComparison.OrdinalIgnoreCase);
            }
        }

        private void UpdateSlavesHeader()
        {
            // The format string comes from the localization table and receives the slave count as
            // its only argument.
            TxtSlavesHeader.Text = string.Format(LangEx.Get("groupControlSlavesHeaderFormat"), SlaveEmbeds.Count);
        }

        // ---------- XAML 事件转发 ----------
        private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The manager handles the selection first. Highlighting then follows the row's
            // ActiveSerial, or is cleared when nothing is selected.
            GroupMirrorMgr.Instance.DeviceList_SelectionChanged(sender, e);
            var selected = DeviceList?.SelectedItem as GroupControlDeviceInfo;
            ApplyEmbedSelection(selected?.ActiveSerial);
        }
        private void DeviceList_MouseDoubleClick(object sender, MouseButtonEventArgs e) => GroupMirrorMgr.Instance.DeviceList_MouseDoubleClick(sender, e);
        private async void BtnEnableWifiTcpip_Click(object sender, RoutedEventArgs e)
        {
            // The row's GroupControlDeviceInfo arrives through the button's CommandParameter;
            // clicks without one are ignored.
            if (sender is not System.Windows.Controls.Button btn) return;
            var info = btn.CommandParameter as GroupControlDeviceInfo;
            if (info == null) return;
            await GroupMirrorMgr.Instance.EnableWifiTcpipForDevice(info);
            e.Handled = true;
        }
        private void BtnHelp_Click(object sender, RoutedEventArgs e) => GroupMirrorMgr.Instance.BtnHelp_Click(sender, e);
        private void BtnStartAll_Click(object sender, RoutedEventArgs e) => GroupMirrorMgr.Instance.BtnStartAll_Click(sender, e);
        private void BtnStopAll_Click(object sender, RoutedEventArgs e) => GroupMirrorMgr.Instance.BtnStopAll_Click(sender, e);

        private void BtnSidebarToggle_Click(object sender, RoutedEventArgs e)
        {
            // 仅折叠 StatsGrid
            _sidebarCollapsed = !_sidebarCollapsed;
            StatsGrid.Visibility = _sidebarCollapsed ? Visibility.Collapsed : Visibility.Visible;
        }

        private void SyncToggleIcon()
        {
            // Shows a closed padlock only when the toggle is checked; unchecked and indeterminate
            // states both show the open one.
            if (TglGroupSync == null) return;
            TglGroupSync.Content = (TglGroupSync.IsChecked == true) ? "🔒" : "🔓";
        }
        private void TglGroupSync_Changed(object sender, RoutedEventArgs e)
        {
            // The icon is updated after the manager has reacted to the new toggle state.
            GroupMirrorMgr.Instance.TglGroupSync_Changed(sender, e);
            SyncToggleIcon();
        }
        private void BtnMasterDisconnect_Click(object sender, RoutedEventArgs e)
        {
            // 只断当前主（其下一个 slave 会被 PromoteFirstSlaveToMaster 顶上）
            if (_masterEmbed == null) return;
            GroupMirrorMgr.Instance.DisconnectEmbedBySerial(_masterEmbed.Serial);
        }

        /// <summary>
        /// Always drops the previous subscription first, so the handler is attached to at most one
        /// view. It then subscribes to the current master, if there is one, and refreshes the
        /// header.
        /// </summary>
        private void SyncMasterHeaderSubscription()
        {
            if (_masterHeaderSubscribed != null)
            {
                _masterHeaderSubscribed.PropertyChanged -= OnMasterCaptionPropertyChanged;
                _masterHeaderSubscribed = null;
            }
            if (_masterEmbed != null)
            {
                _masterHeaderSubscribed = _masterEmbed;
                _masterEmbed.PropertyChanged += OnMasterCaptionPropertyChanged;
            }
            UpdateMasterHeaderDisplay();
        }

        private void OnMasterCaptionPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only Caption changes affect the header; other property changes are ignored.
            if (e.PropertyName != nameof(ControlDeviceView.Caption)) return;
            UpdateMasterHeaderDisplay();
        }

        private void UpdateMasterHeaderDisplay()
        {
            if (TxtMasterDeviceName == null) return;
            if (_masterEmbed == null)
            {
                // With no master, a placeholder dash is written, the header is hidden and the
                // disconnect button is disabled.
                TxtMasterDeviceName.Text = "—";
                TxtMasterDeviceName.ToolTip = null;
                if (MasterHeader != null) MasterHeader.Visibility = Visibility.Collapsed;
                if (BtnMasterDisconnect != null) BtnMasterDisconnect.IsEnabled = false;
                return;
            }
            var cap = _masterEmbed.Caption;
            // A blank or whitespace-only Caption falls back to the serial.
            var name = string.IsNullOrWhiteSpace(cap) ? _masterEmbed.Serial : cap;
            TxtMasterDeviceName.Text = name;
            TxtMasterDeviceName.ToolTip = name;
            if (MasterHeader != null) MasterHeader.Visibility = Visibility.Visible;
            if (BtnMasterDisconnect != null) BtnMasterDisconnect.IsEnabled = true;
        }

        // ---------- 组控底部导航按钮：Home / Back / 多任务 ----------
        private void BtnToolbarHome_Click(object sender, RoutedEventArgs e)
        {
            // Android KEYCODE_HOME = 3
            GroupMirrorMgr.Instance.SendKeyToAll(AndroidKeyCode.Home);
        }

        private void BtnToolbarBack_Click(object sender, RoutedEventArgs e)
        {
            // Android KEYCODE_BACK = 4
            GroupMirrorMgr.Instance.SendKeyToAll(AndroidKeyCode.Back);
        }

        private void BtnToolbarRecent_Click(object sender, RoutedEventArgs e)
        {
            // Android KEYCODE_APP_SWITCH = 187
            GroupMirrorMgr.Instance.SendKeyToAll(AndroidKeyCode.AppSwitch);
        }

        // ---------- 组控画质 / 音频持久化（AppSettings.GroupControl*）----------
        private void GroupSetting_Changed(object sender, RoutedEventArgs e)
        {
            // Any quality or audio control change saves all four settings together.
            PersistGroupSettings();
        }

        private void ApplySavedGroupSettings()
        {
            // The flag is cleared in finally, so an exception while setting controls can't leave
            // saving switched off.
            _loadingGroupSettings = true;
            try
            {
                // If a saved value has no item with a matching Tag, that combo's selection is left
                // unchanged.
                SelectComboByTag(CmbBitrate, AppSettings.GroupControlBitrate);
                SelectComboByTag(CmbResolution, AppSettings.GroupControlResolution);
                SelectComboByTag(CmbFps, AppSettings.GroupControlFps);
                if (ChkAudio != null) ChkAudio.IsChecked = AppSettings.GroupControlAudioEnabled;
            }
            finally { _loadingGroupSettings = false; }
        }

        private void PersistGroupSettings()
        {
            // A combo is saved only when its selected item's Tag parses as an integer in range:
            // bitrate and fps must be above zero, and resolution may be zero. Otherwise the stored
            // value stays as it was. Audio is always written, as false when the checkbox is
            // missing or unchecked.
            if (_loadingGroupSettings) return;
            if (CmbBitrate?.SelectedItem is ComboBoxItem bi
                && int.TryParse(bi.Tag?.ToString(), out int br) && br > 0)
                AppSettings.GroupControlBitrate = br;
            if (CmbResolution?.SelectedItem is ComboBoxItem ri
                && int.TryParse(ri.Tag?.ToString(), out int rs) && rs >= 0)
                AppSettings.GroupControlResolution = rs;
            if (CmbFps?.SelectedItem is ComboBoxItem fi
                && int.TryParse(fi.Tag?.ToString(), out int fp) && fp > 0)
                AppSettings.GroupControlFps = fp;
            AppSettings.GroupControlAudioEnabled = ChkAudio != null && ChkAudio.IsChecked == true;
            // The config is written on every call, even when nothing changed.
            AppSettings.SaveConfig();
        }

        private static void SelectComboByTag(ComboBox? combo, int targetTag)
        {
            if (combo == null) return;
            // Selects the first item whose Tag parses to targetTag; items without an integer Tag
            // are skipped.
            foreach (var item in combo.Items.OfType<ComboBoxItem>())
            {
                if (int.TryParse(item.Tag?.ToString(), out int t) && t == targetTag)
                {
                    combo.SelectedItem = item;
                    return;
                }
            }
        }
    }
}
