/*
 * Hosts a WinForms video panel inside a WPF control, binds a connected device's native render and
 * audio contexts to it, sizes the host to the video, and tears the session down once. The
 * constructor builds the panel and keyboard hook. AttachConnectedDevice binds the surface and
 * stores the contexts. FitHostToVideo re-runs on slot resizes, mode switches and attach. A device
 * disconnect or an explicit disconnect leads to Cleanup, which clears references on the UI thread
 * and then releases the device and contexts on a background task; SessionClosed is raised at most
 * once.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenvitor.ZalveTec.GroupControl
{
    public partial class ControlDeviceView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Created once in the constructor and set as WfHost's child; its WinForms handle is what
        /// RenderHwnd exposes.
        /// </summary>
        readonly VideoRenderPanel _renderPanel;
        /// <summary>
        /// Set only by ApplyMasterMode; when true, SyncSlaveHostToDevicePixelBounds returns without
        /// resizing.
        /// </summary>
        bool _masterFitVideoByAspect;
        IDisposable _keyboardHook;
        /// <summary>
        /// Native handles returned by TryBindSurface; zero means nothing is bound, and Cleanup
        /// passes nonzero ones to the background destroy step.
        /// </summary>
        IntPtr _renderCtx = IntPtr.Zero;
        IntPtr _audioCtx = IntPtr.Zero;
        /// <summary>
        /// One-way latch: once set, attach is refused and repeated Cleanup calls do nothing.
        /// </summary>
        bool _cleanedUp;
        /// <summary>
        /// Keeps SessionClosed to a single raise when both a device disconnect and
        /// DisconnectProjection reach RaiseSessionClosed.
        /// </summary>
        bool _sessionEndRaised;
        /// <summary>
        /// Only a default; FitHostToVideo replaces it with the real frame ratio.
        /// </summary>
        double _videoAspect = 16.0 / 9.0;

        public string Serial { get; private set; }
        public ControlDevice Device { get; private set; }

        /// <summary>
        /// Zero until the panel's handle exists, so callers must check for zero.
        /// </summary>
        public IntPtr RenderHwnd =>
            _renderPanel != null && _renderPanel.IsHandleCreated
                ? _renderPanel.Handle
                : IntPtr.Zero;

        public event Action<ControlDeviceView> SessionClosed;
        /// <summary>主控窗格区域：设为主控</summary>
        public event Action<ControlDeviceView> RequestSetMaster;
        /// <summary>主控窗格区域：断开</summary>
        public event Action<ControlDeviceView> RequestDisconnect;
        /// <summary>选中。</summary>
        public event Action<ControlDeviceView> RequestSelect;
        public event PropertyChangedEventHandler PropertyChanged;

        string _caption;
        bool _isSlaveMode;
        bool _isSelected;

        public string Caption
        {
            get => _caption;
            set
            {
                // Raises PropertyChanged only on an actual change; the other two properties follow
                // the same pattern.
                if (_caption != value)
                {
                    _caption = value;
                    OnPropertyChanged(nameof(Caption));
                }
            }
        }

        public bool IsSlaveMode
        {
            get => _isSlaveMode;
            set
            {
                if (_isSlaveMode != value)
                {
                    _isSlaveMode = value;
                    OnPropertyChanged(nameof(IsSlaveMode));
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public System.Windows.Input.ICommand SetMasterCommand { get; }
        public System.Windows.Input.ICommand DisconnectCommand { get; }

        void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public ControlDeviceView(string serial)
        {
            // Both commands just forward to events with this view as the argument; the owner
            // decides what to do.
            SetMasterCommand = new RelayCommand(() => RequestSetMaster?.Invoke(this));
            DisconnectCommand = new RelayCommand(() => RequestDisconnect?.Invoke(this));
            InitializeComponent();
            // A null serial becomes an empty string, which also becomes the initial caption.
            Serial = serial ?? "";
            Caption = Serial;
            _masterFitVideoByAspect = false;
            _renderPanel = new VideoRenderPanel { Dock = System.Windows.Forms.DockStyle.Fill, BackColor = System.Drawing.Color.Black };
            // The hook reads Device through a lambda, so it follows later attach and cleanup;
            // Cleanup disposes it.
            _keyboardHook = WinFormsKeyboard.Attach(_renderPanel, () => Device);
            WfHost.Child = _renderPanel;
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            WfHost.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            WfHost.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            // Any change in the slot's size re-fits the host width to the video ratio.
            VideoSlot.SizeChanged += (_, __) => FitHostToVideo();
            Loaded += (s, e) =>
            {
                // Forces the WinForms handle to exist so RenderHwnd is nonzero before binding or
                // fitting.
                if (!_renderPanel.IsHandleCreated) _renderPanel.CreateControl();
                FitHostToVideo();
            };
        }
        /// <summary>主控窗格：按视频比例适配。</summary>
        public void ApplyMasterMode()
        {
            _masterFitVideoByAspect = true;
            IsSlaveMode = false;
            // Clearing the local values lets height and margin fall back to their non-local values
            // after slave mode set them.
            ClearValue(HeightProperty);
            ClearValue(MarginProperty);
            // Queued at Loaded priority so the fit runs after layout has updated
            // VideoSlot.ActualHeight.
            Dispatcher.BeginInvoke(new Action(FitHostToVideo), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        public void ApplySlaveMode(double height)
        {
            _masterFitVideoByAspect = false;
            IsSlaveMode = true;
            Height = height;
            Margin = new Thickness(0, 0, 16, 16);
            Dispatcher.BeginInvoke(new Action(FitHostToVideo), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        public void SetCaption(string text)
        {
            // Null or empty text is ignored, keeping the previous caption, e.g. the serial.
            if (!string.IsNullOrEmpty(text)) Caption = text;
        }

        public void TryFocusPanel()
        {
            // Focus failures are swallowed on purpose; focus is best effort.
            try { _renderPanel?.Focus(); } catch { }
        }

        private void Root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RequestSelect?.Invoke(this);
        }

        public bool AttachConnectedDevice(ControlDevice device)
        {
            // Once cleaned up, a view cannot be reused; a new view is needed for a new session.
            if (device == null || _cleanedUp) return false;
            if (!_renderPanel.IsHandleCreated) _renderPanel.CreateControl();
            Device = device;
            // The handle is passed as a delegate, so the binding reads RenderHwnd when it needs
            // it.
            var bind = ControlConnect.TryBindSurface(device, _renderPanel, () => RenderHwnd, "ScrcpyEmbeddedView");
            if (!bind.Success)
            {
                // 连接失败时避免把 device 挂在空壳 UI 上。
                Device = null;
                return false;
            }
            _renderCtx = bind.RenderContext;
            _audioCtx = bind.AudioContext;
            // Subscribed only after a successful bind, so a failed attach leaves no handler;
            // Cleanup unsubscribes.
            Device.Disconnected += OnDeviceDisconnected;
            SetCaption(GroupMirrorMgr.Instance.GetUnifiedDeviceLabel(Serial, Device.DeviceName));
            _renderPanel.TouchInputSuspended = false;
            _renderPanel.TouchDevice = Device;
            Dispatcher.BeginInvoke(new Action(FitHostToVideo), System.Windows.Threading.DispatcherPriority.Loaded);
            return true;
        }

        /// <summary>按槽位高度与视频比例设置宿主宽高。</summary>
        void FitHostToVideo()
        {
            if (_cleanedUp || VideoSlot == null) return;
            if (Device == null || Device.FrameWidth <= 0 || Device.FrameHeight <= 0)
                return;
            // Example: a 1920x1080 frame gives an aspect ratio of about 1.778; with a 360 DIP slot
            // height, w = 640.
            _videoAspect = (double)Device.FrameWidth / Device.FrameHeight;
            var ph = VideoSlot.ActualHeight;
            // Heights under 4 DIPs, as before layout, are skipped to avoid a degenerate host size.
            if (ph < 4) return;
            var w = ph * _videoAspect;
            // Both values may be rounded to whole device pixels so the WinForms child aligns with
            // physical pixels.
            WpfWinFormsInteropAlignment.SnapSizeDipsToDevicePixels(VideoSlot, ref w, ref ph);
            WfHost.Width = w;
            WfHost.Height = ph;
            // The control's own width follows the video, since it is left-aligned and does not
            // stretch.
            Width = w;
            if (_renderCtx != IntPtr.Zero)
            {
                // Lets the native renderer pick up the new surface size; errors are ignored.
                try { RenderNative.render_resize(_renderCtx); } catch { }
            }
        }

        void SyncSlaveHostToDevicePixelBounds()
        {
            // In slave mode the host fills the whole slot instead of matching the video ratio.
            if (_masterFitVideoByAspect || _cleanedUp || VideoSlot == null) return;
            var w = VideoSlot.ActualWidth;
            var h = VideoSlot.ActualHeight;
            if (w < 1 || h < 1) return;
            WpfWinFormsInteropAlignment.SnapSizeDipsToDevicePixels(VideoSlot, ref w, ref h);
            WfHost.Width = w;
            WfHost.Height = h;
            if (_renderCtx != IntPtr.Zero)
            {
                try { RenderNative.render_resize(_renderCtx); } catch { }
            }
        }

        void OnDeviceDisconnected(ControlDevice dev)
        {
            // Disconnected may be raised off the UI thread, so teardown is marshaled to the
            // dispatcher.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Cleanup();
                RaiseSessionClosed();
            }));
        }

        /// <summary>主动断开。播放器被关或用户要求断开投屏时调用。</summary>
        public void DisconnectProjection()
        {
            Cleanup();
            RaiseSessionClosed();
        }

        /// <summary>断开但不触发 SessionClosed。</summary>
        public void SilentDisconnect()
        {
            Cleanup();
        }

        void RaiseSessionClosed()
        {
            if (_sessionEndRaised) return;
            _sessionEndRaised = true;
            // Exceptions from SessionClosed handlers are swallowed so teardown is never
            // interrupted.
            try { SessionClosed?.Invoke(this); } catch { }
        }

        void Cleanup()
        {
            if (_cleanedUp) return;
            _cleanedUp = true;
            try { _keyboardHook?.Dispose(); } catch { }
            _keyboardHook = null;

            // 防止后台线程仍访问 WinForms 句柄：先清空渲染挂接引用。
            _renderPanel.PrepareForDisconnect();
            _renderPanel.TouchDevice = null;
            _renderPanel.RenderCtx = IntPtr.Zero;

            // Values are copied to locals and the fields zeroed, so later FitHostToVideo calls
            // stop on the null Device and cannot reach released handles.
            var dev = Device;
            var renderCtx = _renderCtx;
            var audioCtx = _audioCtx;
            Device = null;
            _renderCtx = IntPtr.Zero;
            _audioCtx = IntPtr.Zero;

            // 先把 ControlDevice 自己持有的引用清空，避免双向引用/句柄意外再被触碰。
            if (dev != null)
            {
                dev.RenderContext = IntPtr.Zero;
                dev.AudioContext = IntPtr.Zero;
                // Unsubscribing prevents a second teardown call from this device's later
                // disconnect.
                dev.Disconnected -= OnDeviceDisconnected;
            }

            // 在后台释放设备，等待约 200ms 后再销毁渲染与音频上下文。
            System.Threading.Tasks.Task.Run(() =>
            {
                // Device disposal goes first and runs off the UI thread, so a slow dispose does
                // not block the interface.
                try { dev?.Dispose(); } catch { }
                System.Threading.Thread.Sleep(200);
                // 先销毁解码，再拆音频。
                try
                {
                    // Each destroy has its own try block, so a failure in render teardown does not
                    // skip audio teardown.
                    if (renderCtx != IntPtr.Zero)
                        RenderNative.render_destroy(renderCtx);
                }
                catch { }
                try
                {
                    if (audioCtx != IntPtr.Zero)
                        RenderNative.audio_destroy(audioCtx);
                }
                catch { }
            });
        }
    }
}
