/*
 * Shows one device's mirrored screen in a WPF window. A WinForms panel in the XAML host is the
 * surface that native rendering draws to and that takes touch input; keyboard input goes through a
 * hook that reads the current Device on each use. AttachConnectedDevice binds a connected device
 * to the panel, stores the render and audio contexts, and schedules a resize to the video's aspect
 * ratio, which OnWindowSizeChanged then keeps. Cleanup, reached from Disconnect or from closing,
 * clears references on the UI thread and releases the device and native contexts on a background
 * task.
 */
namespace Zenvitor.ZalveTec.GroupControl
{
    using System;
    using System.Windows;
    using Native = Zenvitor.ZalveTec.GroupControl.RenderNative;

    /// <summary>
    /// 群控单设备窗口：内嵌视频渲染面板，处理触控与键盘输入。
    /// 清理时销毁 native 渲染与音频上下文。
    /// </summary>
    public partial class ControlWindow : Window
    {
        private readonly VideoRenderPanel _renderPanel;

        private nint _renderCtx = IntPtr.Zero;
        private nint _audioCtx = IntPtr.Zero;
        private double _videoAspect = 0; // 视频宽高比，用于自动调整窗口大小
        private IDisposable _keyboardHook;
        /// <summary>
        /// Set while this code assigns Width/Height itself, so the SizeChanged event this raises is
        /// ignored instead of re-entering the handler.
        /// </summary>
        private bool _adjustingSize;
        /// <summary>
        /// True once resources have been released; attaching a new device resets it so the next
        /// Cleanup runs again.
        /// </summary>
        private bool _cleanedUp;

        public string Serial { get; private set; }
        public ControlDevice Device { get; private set; }

        /// <summary>
        /// 渲染面板的窗口句柄；句柄尚未创建时为 IntPtr.Zero。
        /// </summary>
        public nint RenderHwnd
        {
            get
            {
                // Checking IsHandleCreated first avoids reading Handle, which in WinForms creates
                // the handle as a side effect.
                return _renderPanel.IsHandleCreated ? _renderPanel.Handle : IntPtr.Zero;
            }
        }

        public event Action<ControlWindow> DeviceDisconnected;

        public ControlWindow(string serial)
        {
            InitializeComponent();

            Serial = serial;
            Title = serial;

            // 创建渲染面板作为 native 渲染的输出目标，放入 XAML 中的 WinForms host
            _renderPanel = new VideoRenderPanel
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                BackColor = System.Drawing.Color.Black,
            };
            // The lambda reads Device each time it is used, so the hook follows whichever device
            // is attached, or null when none is.
            _keyboardHook = WinFormsKeyboard.Attach(_renderPanel, () => Device);
            WfHost.Child = _renderPanel;
            Loaded += OnWindowLoaded;
            SizeChanged += OnWindowSizeChanged;
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // 确保渲染面板句柄已创建
            if (!_renderPanel.IsHandleCreated)
            {
                // After this, RenderHwnd is non-zero once the window has loaded.
                _renderPanel.CreateControl();
            }
        }

        /// <summary>保持窗口为视频宽高比，等比缩放避免画面拉伸。</summary>
        private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Until a frame size is known the aspect is 0 and the window resizes freely. Maximized
            // and minimized states are left alone.
            if (_adjustingSize || _videoAspect <= 0)
                return;
            if (WindowState != WindowState.Normal)
                return;

            _adjustingSize = true;
            try
            {
                double w = Width;
                // Width drives the size and height is recomputed from it; for example, width 540
                // at aspect 0.5 gives height 1080. Both are then snapped to whole device pixels.
                double h = w / _videoAspect;
                WpfWinFormsInteropAlignment.SnapSizeDipsToDevicePixels(this, ref w, ref h);
                Width = w;
                Height = h;
            }
            finally
            {
                _adjustingSize = false;
            }
        }

        /// <summary>
        /// 连接成功后调用：把设备交给本窗口托管，绑定渲染面板并接管触控输入。
        /// </summary>
        public bool AttachConnectedDevice(ControlDevice device)
        {
            if (device == null)
                return false;

            // 确保渲染面板句柄可用
            if (!_renderPanel.IsHandleCreated)
            {
                // Binding reads the handle through RenderHwnd, which stays zero until the handle
                // exists.
                _renderPanel.CreateControl();
            }

            Device = device;

            var bound = ControlConnect.TryBindSurface(device, _renderPanel, () => RenderHwnd, "ControlWindow");
            if (!bound.Success)
            {
                // On failure the window keeps no device, so the keyboard hook and later cleanup
                // both see null.
                Device = null;
                return false;
            }

            _renderCtx = bound.RenderContext;
            _audioCtx = bound.AudioContext;
            device.Disconnected += OnDeviceDisconnected;
            // A device attached after Disconnect is released again by the next Cleanup.
            _cleanedUp = false;

            Title = GroupMirrorMgr.Instance.GetConnectedDisplayLabel(Serial, device.DeviceName);
            _renderPanel.TouchInputSuspended = false;
            _renderPanel.TouchDevice = device;
            // 异步按视频比例调整窗口大小
            Dispatcher.BeginInvoke((Action)FitWindowToVideo);

            return true;
        }

        /// <summary>按屏幕大小和视频宽高比设置窗口大小并居中。</summary>
        private void FitWindowToVideo()
        {
            if (Device == null || Device.FrameWidth <= 0 || Device.FrameHeight <= 0)
                return;

            // Width over height; for example, a 1080x2340 frame gives about 0.46.
            _videoAspect = (double)Device.FrameWidth / Device.FrameHeight;

            PresentationSource src = PresentationSource.FromVisual(this);
            // The TransformToDevice scale factors (1.0 at 96 DPI, 1.5 at 144 DPI) divide pixel
            // sizes into the units of Width and Height. If the window has no presentation source,
            // 1.0 is used.
            double dpiX = src?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
            double dpiY = src?.CompositionTarget?.TransformToDevice.M22 ?? 1.0;
            var screen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);

            double maxW = screen.WorkingArea.Width / dpiX * 0.8;
            double maxH = screen.WorkingArea.Height / dpiY * 0.8;

            // 以视频高度优先；超出限制时以宽度为准
            double targetH = Math.Min(Device.FrameHeight / dpiY, maxH);
            // Example at scale 1.5 with a 1920x1040 working area and a 1080x2340 frame: maxH is
            // 554.7, targetH is min(1560, 554.7) = 554.7, and targetW is about 256, well under
            // maxW 1024.
            double targetW = targetH * _videoAspect;
            if (targetW > maxW)
            {
                targetW = maxW;
                targetH = targetW / _videoAspect;
            }

            WpfWinFormsInteropAlignment.SnapSizeDipsToDevicePixels(this, ref targetW, ref targetH);
            // The flag stops OnWindowSizeChanged from recomputing the height from the new width.
            _adjustingSize = true;
            Width = targetW;
            Height = targetH;
            _adjustingSize = false;

            // Centers the window in the working area of the screen it is on.
            Left = screen.WorkingArea.Left / dpiX + (screen.WorkingArea.Width / dpiX - targetW) / 2;
            Top = screen.WorkingArea.Top / dpiY + (screen.WorkingArea.Height / dpiY - targetH) / 2;
        }

        private void OnDeviceDisconnected(ControlDevice dev)
        {
            // Handlers run later on the window's dispatcher thread, not on the thread that raised
            // Disconnected.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                DeviceDisconnected?.Invoke(this);
            }));
        }

        /// <summary>
        /// 断开当前设备并释放渲染资源，不关闭窗口。
        /// </summary>
        public void Disconnect()
        {
            Cleanup();
        }

        private void Cleanup()
        {
            // Repeated calls, such as Disconnect followed by closing the window, do nothing.
            if (_cleanedUp)
            {
                return;
            }

            _cleanedUp = true;

            try
            {
                _keyboardHook?.Dispose();
            }
            catch { }

            _keyboardHook = null;

            // 先让渲染面板准备断开，再清理设备与上下文
            _renderPanel.PrepareForDisconnect();
            _renderPanel.TouchDevice = null;
            _renderPanel.RenderCtx = IntPtr.Zero;

            // Local copies let the fields be cleared at once on the UI thread while the task below
            // still releases the old objects.
            var dev = Device;
            var renderCtx = _renderCtx;
            var audioCtx = _audioCtx;
            Device = null;
            _renderCtx = IntPtr.Zero;
            _audioCtx = IntPtr.Zero;
            if (dev != null)
            {
                // The device's context fields are cleared here, so the contexts are destroyed only
                // by the task below.
                dev.RenderContext = IntPtr.Zero;
                dev.AudioContext = IntPtr.Zero;
                dev.Disconnected -= OnDeviceDisconnected;
            }

            // Release runs off the UI thread: the device is disposed first, then 200 ms pass, then
            // the render and audio contexts are destroyed. Each step has its own try, so one
            // failure does not skip the rest.
            _ = System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    dev?.Dispose();
                }
                catch { }

                System.Threading.Thread.Sleep(200);

                try
                {
                    if (renderCtx != IntPtr.Zero)
                    {
                        Native.render_destroy(renderCtx);
                    }
                }
                catch { }

                try
                {
                    if (audioCtx != IntPtr.Zero)
                    {
                        Native.audio_destroy(audioCtx);
                    }
                }
                catch { }
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            // The flag is captured before Cleanup sets it, so closing raises DeviceDisconnected
            // only if the window had not already been cleaned up.
            bool wasCleanedUp = _cleanedUp;
            Cleanup();

            if (!wasCleanedUp)
            {
                DeviceDisconnected?.Invoke(this);
            }

            base.OnClosed(e);
        }
    }
}
