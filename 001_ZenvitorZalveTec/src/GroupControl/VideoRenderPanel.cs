/*
 * A WinForms panel that hosts native video output and turns local mouse, wheel, key and IME input
 * into input for an Android device. The mouse handlers map client coordinates to frame
 * coordinates, send touch or scroll events to TouchDevice, and repeat each event to group mirror
 * slaves. _mouseDown and _buttonsState carry the press state between down, move and up. WndProc
 * skips background erase and paint so the native renderer owns the surface, and it calls
 * render_resize on paint and size. IME messages pin the composition and candidate windows near the
 * bottom centre, refreshed by a timer while composing. Committed text, from IME results or plain
 * WM_CHAR, is raised through TextCommitted.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Zenvitor.ZalveTec.GroupControl
{
    internal class VideoRenderPanel : Panel
    {
        /// <summary>
        /// IME form styles: CfsPoint places the window at ptCurrentPos, and CfsForcePosition makes
        /// the composition window use that point exactly.
        /// </summary>
        private const uint CfsPoint = 0x2;
        private const uint CfsForcePosition = 0x20;

        /// <summary>
        /// True from the first mapped press until every button is released; it gates whether Move
        /// events are sent.
        /// </summary>
        private bool _mouseDown;
        /// <summary>
        /// Bitmask of Android buttons currently held (1, 2 or 4 from MouseButtonToAndroid). It is
        /// sent as the buttons field with every touch and scroll event.
        /// </summary>
        private uint _buttonsState;
        /// <summary>
        /// '\0' means no high surrogate is waiting for its low half.
        /// </summary>
        private char _pendingHighSurrogate;

        private const int WM_CHAR = 0x0102;
        private const int WM_IME_REQUEST = 0x0288;
        private const int IMR_COMPOSITIONWINDOW = 0x0001;
        private const int IMR_CANDIDATEWINDOW = 0x0002;
        private const int IMR_QUERYCHARPOSITION = 0x0006;
        private const int WM_IME_STARTCOMPOSITION = 0x010D;
        private const int WM_IME_COMPOSITION = 0x010F;
        private const int WM_IME_ENDCOMPOSITION = 0x010E;
        private const int WM_IME_NOTIFY = 0x0282;
        private const int IMN_CHANGECANDIDATE = 0x0003;
        private const int IMN_OPENCANDIDATE = 0x0005;
        private const int WM_ERASEBKGND = 0x0014;
        private const int WM_PAINT = 0x000F;
        private const int WM_SIZE = 0x0005;
        private const int WM_IME_SETCONTEXT = 0x0281;
        private const int GCS_COMPSTR = 0x0008;
        private const int GCS_RESULTSTR = 0x0800;
        /// <summary>
        /// Created on first use; it runs only while an IME composition is active.
        /// </summary>
        private System.Windows.Forms.Timer _imeRepositionTimer;

        [DllImport("imm32.dll")]
        private static extern IntPtr ImmGetContext(IntPtr hWnd);

        [DllImport("imm32.dll")]
        private static extern bool ImmReleaseContext(IntPtr hWnd, IntPtr hIMC);

        [DllImport("imm32.dll", CharSet = CharSet.Unicode)]
        private static extern int ImmGetCompositionString(IntPtr hIMC, int dwIndex, byte[] lpBuf, int dwBufLen);

        [DllImport("imm32.dll", CharSet = CharSet.Unicode)]
        private static extern bool ImmSetCompositionWindow(IntPtr hIMC, ref COMPOSITIONFORM lpCompForm);

        [DllImport("imm32.dll", CharSet = CharSet.Unicode)]
        private static extern bool ImmSetCandidateWindow(IntPtr hIMC, ref CANDIDATEFORM lpCandidate);

        [DllImport("imm32.dll")]
        private static extern IntPtr ImmAssociateContext(IntPtr hWnd, IntPtr hIMC);

        [DllImport("user32.dll")]
        private static extern bool ValidateRect(IntPtr hWnd, IntPtr lpRect);

        public event Action<string> TextCommitted;
        public event Func<Keys, bool> CommandKeyPressed;
        /// <summary>
        /// Native render context pointer. While it is zero, paint and size messages skip
        /// render_resize.
        /// </summary>
        public IntPtr RenderCtx { get; set; }
        public bool IsComposing { get; private set; }
        /// <summary>
        /// 当前鼠标事件归属的设备。<see cref="TouchInputSuspended"/> 为 true 时不下发鼠标事件。
        /// </summary>
        public ControlDevice TouchDevice { get; set; }
        /// <summary>
        /// 切换设备/断线期间置 true：禁止下发鼠标事件。
        /// </summary>
        public bool TouchInputSuspended { get; set; }

        public VideoRenderPanel()
        {
            // UserPaint, Opaque and AllPaintingInWmPaint stop WinForms from painting a background.
            // Selectable together with TabStop lets the panel take keyboard focus for key and IME
            // input.
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.Selectable
                     | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            TabStop = true;
            DoubleBuffered = true;
            Margin = Padding.Empty;
            Padding = Padding.Empty;
            ResizeRedraw = false;
            ImeMode = ImeMode.On;
        }

        /// <summary>
        /// The IME context is fetched once per handle and reused. While it is zero, each use
        /// fetches a temporary context and releases it afterwards.
        /// </summary>
        private IntPtr _imeContextOwned = IntPtr.Zero;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // This guard keeps a context that was already obtained from being fetched again.
            if (_imeContextOwned == IntPtr.Zero)
            {
                _imeContextOwned = ImmGetContext(Handle);
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            StopImeRepositionTimer();
            if (_imeContextOwned != IntPtr.Zero)
            {
                var h = Handle;
                if (h != IntPtr.Zero) ImmReleaseContext(h, _imeContextOwned);
                _imeContextOwned = IntPtr.Zero;
            }
            base.OnHandleDestroyed(e);
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is torn down only on explicit disposal. Tick is unhooked first so a
            // pending tick cannot call back into a disposed panel.
            if (disposing && _imeRepositionTimer != null)
            {
                _imeRepositionTimer.Stop();
                _imeRepositionTimer.Tick -= ImeRepositionTimer_Tick;
                _imeRepositionTimer.Dispose();
                _imeRepositionTimer = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>主动断线/重用控件时调用：摘除 pending 鼠标状态。</summary>
        public void PrepareForDisconnect()
        {
            // Input is suspended first so no new mouse event reaches the device while the press
            // state is cleared.
            TouchInputSuspended = true;
            Capture = false;
            _mouseDown = false;
            _buttonsState = 0;
            StopImeRepositionTimer();
        }

        // ---- 鼠标 → 设备坐标映射（绑定当前设备帧尺寸）----
        private bool TryMapMouseToFrame(int mouseX, int mouseY, out int frameX, out int frameY)
        {
            // The property is read once into a local so a device swap during this call cannot mix
            // two devices.
            var dev = TouchDevice;
            if (dev == null || !dev.IsConnected || dev.FrameWidth <= 0 || dev.FrameHeight <= 0)
            {
                frameX = frameY = 0;
                return false;
            }
            var client = ClientSize;
            if (client.Width <= 0 || client.Height <= 0)
            {
                frameX = frameY = 0;
                return false;
            }
            // The panel's client size is passed in both size pairs. A false result, for a point
            // the helper cannot map, makes callers drop the event.
            return ControlScreenInput.WindowClientToFrame(
                mouseX, mouseY,
                client.Width, client.Height,
                client.Width, client.Height,
                dev.FrameWidth, dev.FrameHeight,
                out frameX, out frameY);
        }

        private static uint MouseButtonToAndroid(MouseButtons btn)
        {
            switch (btn)
            {
                case MouseButtons.Left: return 1; // BUTTON_PRIMARY
                case MouseButtons.Right: return 2; // BUTTON_SECONDARY
                case MouseButtons.Middle: return 4; // BUTTON_TERTIARY
                // X buttons and any other value are sent as the primary button.
                default: return 1;
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Focus follows the pointer so keys and IME input reach the panel without a click.
            if (!Focused) Focus();
        }

        private bool TryHandleImeRequest(ref Message m)
        {
            // A zero LParam leaves no buffer to fill, so the request falls to default handling.
            if (!IsHandleCreated || m.LParam == IntPtr.Zero) return false;

            GetFixedImeClientPositions(out var compositionClient, out var candidateClient);
            var screenComposition = PointToScreen(compositionClient);

            var imeRequest = m.WParam.ToInt32();
            try
            {
                if (imeRequest == IMR_COMPOSITIONWINDOW)
                {
                    // The composition form is written straight into the caller's buffer at the
                    // fixed client point, and a result of 1 reports it as filled.
                    var form = new COMPOSITIONFORM
                    {
                        dwStyle = CfsPoint | CfsForcePosition,
                        ptCurrentPos = new NativePoint { X = compositionClient.X, Y = compositionClient.Y },
                        rcArea = default(NativeRect)
                    };
                    Marshal.StructureToPtr(form, m.LParam, false);
                    m.Result = (IntPtr)1;
                    return true;
                }

                if (imeRequest == IMR_CANDIDATEWINDOW)
                {
                    // The existing form is read first so its dwIndex is kept, and only the style,
                    // point and area are overwritten.
                    var form = (CANDIDATEFORM)Marshal.PtrToStructure(m.LParam, typeof(CANDIDATEFORM));
                    form.dwStyle = CfsPoint;
                    form.ptCurrentPos = new NativePoint { X = candidateClient.X, Y = candidateClient.Y };
                    form.rcArea = default(NativeRect);
                    Marshal.StructureToPtr(form, m.LParam, false);
                    m.Result = (IntPtr)1;
                    return true;
                }

                if (imeRequest == IMR_QUERYCHARPOSITION)
                {
                    var size = Marshal.SizeOf(typeof(IMECHARPOSITION));
                    // IMECHARPOSITION uses screen coordinates, so the composition point is
                    // converted. The line height is fixed at 22, and the document rectangle is the
                    // panel's client area on screen.
                    var info = new IMECHARPOSITION
                    {
                        dwSize = (uint)size,
                        dwCharPos = 0,
                        ptX = screenComposition.X,
                        ptY = screenComposition.Y,
                        cLineHeight = 22,
                    };
                    var clientRect = ClientRectangle;
                    var screenTopLeft = PointToScreen(new Point(clientRect.Left, clientRect.Top));
                    var screenBottomRight = PointToScreen(new Point(clientRect.Right, clientRect.Bottom));
                    info.rcDocLeft = screenTopLeft.X;
                    info.rcDocTop = screenTopLeft.Y;
                    info.rcDocRight = screenBottomRight.X;
                    info.rcDocBottom = screenBottomRight.Y;
                    Marshal.StructureToPtr(info, m.LParam, false);
                    m.Result = (IntPtr)1;
                    return true;
                }
            }
            catch
            {
                // A marshalling failure declines the request, and WndProc then passes it to
                // default handling.
                return false;
            }

            return false;
        }

        private void GetFixedImeClientPositions(out Point compositionClient, out Point candidateClient)
        {
            compositionClient = Point.Empty;
            candidateClient = Point.Empty;
            if (!IsHandleCreated || ClientSize.Width <= 0 || ClientSize.Height <= 0) return;

            // Example: for an 800×600 client, composition sits at (400, 560) and candidates at
            // (400, 512). For a 300×100 client, both Y values hit the floor: max(32, 60) = 60 and
            // max(32, 12) = 32.
            var x = ClientSize.Width / 2;
            var bottomY = Math.Max(32, ClientSize.Height - 40);
            var candidateY = Math.Max(32, ClientSize.Height - 88);
            compositionClient = new Point(x, bottomY);
            candidateClient = new Point(x, candidateY);
        }

        private void EnsureImeRepositionTimer()
        {
            if (_imeRepositionTimer != null) return;
            // Every 50 ms the tick re-applies the fixed positions while composing.
            _imeRepositionTimer = new System.Windows.Forms.Timer { Interval = 50 };
            _imeRepositionTimer.Tick += ImeRepositionTimer_Tick;
        }

        private void ImeRepositionTimer_Tick(object sender, EventArgs e)
        {
            // The timer stops itself once composition has ended, so it never runs idle.
            if (!IsComposing)
            {
                StopImeRepositionTimer();
                return;
            }
            UpdateImeCompositionWindow();
        }

        private void StartImeRepositionTimer()
        {
            EnsureImeRepositionTimer();
            UpdateImeCompositionWindow();
            _imeRepositionTimer.Start();
        }

        private void StopImeRepositionTimer()
        {
            if (_imeRepositionTimer != null) _imeRepositionTimer.Stop();
        }

        private void UpdateImeCompositionWindow()
        {
            if (!IsHandleCreated || ClientSize.Width <= 0 || ClientSize.Height <= 0) return;

            GetFixedImeClientPositions(out var compositionClient, out var candidateClient);

            // The owned context is preferred. Otherwise a temporary one is fetched and released in
            // the finally block.
            var himc = _imeContextOwned != IntPtr.Zero ? _imeContextOwned : ImmGetContext(Handle);
            if (himc == IntPtr.Zero) return;

            var releaseContext = _imeContextOwned == IntPtr.Zero;
            try
            {
                var compForm = new COMPOSITIONFORM
                {
                    dwStyle = CfsPoint | CfsForcePosition,
                    ptCurrentPos = new NativePoint { X = compositionClient.X, Y = compositionClient.Y },
                    rcArea = default(NativeRect)
                };
                ImmSetCompositionWindow(himc, ref compForm);

                // Candidate slots 0 to 3 are all set to the same point.
                for (uint candidateIndex = 0; candidateIndex < 4; candidateIndex++)
                {
                    var candForm = new CANDIDATEFORM
                    {
                        dwIndex = candidateIndex,
                        dwStyle = CfsPoint,
                        ptCurrentPos = new NativePoint { X = candidateClient.X, Y = candidateClient.Y },
                        rcArea = default(NativeRect)
                    };
                    ImmSetCandidateWindow(himc, ref candForm);
                }
            }
            finally
            {
                if (releaseContext) ImmReleaseContext(Handle, himc);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!Focused) Focus();

            // 切换设备期间（TouchInputSuspended 外部置位，或 TouchDevice 已切空/未连接）不下发鼠标
            var dev = TouchDevice;
            // Presses made while suspended, disconnected or without a device are dropped and leave
            // no recorded state.
            if (dev == null || !dev.IsConnected || TouchInputSuspended)
                return;

            var btn = MouseButtonToAndroid(e.Button);
            // A point that cannot be mapped ignores the press entirely, so no Up will later be
            // sent for it.
            if (!TryMapMouseToFrame(e.X, e.Y, out var dx, out var dy))
                return;

            _mouseDown = true;
            _buttonsState |= btn;

            dev.SendTouch(AndroidMotionEventAction.Down, dx, dy,
                pressure: 1.0f, actionButton: btn, buttons: _buttonsState);

            // 镜像组开启时广播同一批鼠标触摸到所有子设备
            GroupMirrorMgr.Instance.BroadcastTouchToSlavesIfSync(dev,
                AndroidMotionEventAction.Down, dx, dy, 1.0f, btn, _buttonsState);

            // Capture keeps Move and Up events coming while the pointer is dragged outside the
            // panel.
            Capture = true;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            var dev = TouchDevice;
            if (dev != null && dev.IsConnected && !TouchInputSuspended)
            {
                var btn = MouseButtonToAndroid(e.Button);
                // Only a button this panel recorded as down produces an Up. A release without a
                // matching press just goes to the base handler.
                if ((_buttonsState & btn) != 0)
                {
                    // 映射失败时回退到左上角，避免 UP 丢失导致按键卡住
                    if (!TryMapMouseToFrame(e.X, e.Y, out var dx, out var dy))
                        TryMapMouseToFrame(0, 0, out dx, out dy);
                    // Example: with left and right held (3), releasing right (2) gives newButtons
                    // 1, and the Up carries actionButton 2 with buttons 1.
                    var newButtons = _buttonsState & ~btn;

                    dev.SendTouch(AndroidMotionEventAction.Up, dx, dy,
                        pressure: 0.0f, actionButton: btn, buttons: newButtons);

                    // 镜像组开启时广播同一批鼠标触摸到所有子设备
                    GroupMirrorMgr.Instance.BroadcastTouchToSlavesIfSync(dev,
                        AndroidMotionEventAction.Up, dx, dy, 0.0f, btn, newButtons);

                    _buttonsState = newButtons;

                    // Capture and the drag state are dropped only when every button is up.
                    if (_buttonsState == 0)
                    {
                        _mouseDown = false;
                        Capture = false;
                    }
                }
            }

            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            var dev = TouchDevice;
            if (dev != null && dev.IsConnected && !TouchInputSuspended)
            {
                // 左键仍按下但未记录按下状态时，补发一个 DOWN 以继续拖拽
                if (((e.Button & MouseButtons.Left) != 0 || (Control.MouseButtons & MouseButtons.Left) != 0)
                    && !_mouseDown
                    && TryMapMouseToFrame(e.X, e.Y, out var downDx, out var downDy))
                {
                    _mouseDown = true;
                    _buttonsState |= 1;

                    dev.SendTouch(AndroidMotionEventAction.Down, downDx, downDy,
                        pressure: 1.0f, actionButton: 1, buttons: _buttonsState);

                    // 镜像组开启时广播同一批鼠标触摸到所有子设备
                    GroupMirrorMgr.Instance.BroadcastTouchToSlavesIfSync(dev,
                        AndroidMotionEventAction.Down, downDx, downDy, 1.0f, 1, _buttonsState);

                    Capture = true;
                }

                // Moves are forwarded only while a press is recorded; plain hover is not sent.
                // Move events carry actionButton 0.
                if (_mouseDown && TryMapMouseToFrame(e.X, e.Y, out var dx, out var dy))
                {
                    dev.SendTouch(AndroidMotionEventAction.Move, dx, dy,
                        pressure: 1.0f, actionButton: 0, buttons: _buttonsState);

                    // 镜像组开启时广播同一批鼠标触摸到所有子设备
                    GroupMirrorMgr.Instance.BroadcastTouchToSlavesIfSync(dev,
                        AndroidMotionEventAction.Move, dx, dy, 1.0f, 0, _buttonsState);
                }
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            var dev = TouchDevice;
            if (dev != null && dev.IsConnected && !TouchInputSuspended)
            {
                // vscroll 正向 = 滚轮上；该字段是 16 位定点数，服务端再乘 16，2048 即一整格
                var vscroll = (short)(e.Delta > 0 ? 2048 : -2048);
                // 滚轮落点：鼠标当前位置（不需要先按下）
                if (TryMapMouseToFrame(e.X, e.Y, out var sx, out var sy))
                {
                    // The horizontal scroll is always 0 here.
                    dev.SendScroll(sx, sy, 0, vscroll, _buttonsState);
                    // 镜像组开启时广播同一批滚动事件到所有子设备
                    GroupMirrorMgr.Instance.BroadcastScrollToSlavesIfSync(dev, sx, sy, 0, vscroll, _buttonsState);
                }
            }

            base.OnMouseWheel(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            var key = keyData & Keys.KeyCode;
            // Tab and the arrow keys are claimed as input keys, so they reach key handling instead
            // of moving focus between controls.
            if (key == Keys.Tab || key == Keys.Left || key == Keys.Up || key == Keys.Right || key == Keys.Down)
                return true;
            return base.IsInputKey(keyData);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // A handler that returns true consumes the key before normal command processing.
            if (CommandKeyPressed != null && CommandKeyPressed(keyData)) return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_ERASEBKGND)
            {
                // Returning 1 tells Windows the background is already erased, so nothing is filled
                // over the native output.
                m.Result = (IntPtr)1;
                return;
            }
            if (m.Msg == WM_PAINT)
            {
                // 内容由原生渲染器绘制：ValidateRect 清除更新区域，并通知渲染器重布局
                ValidateRect(Handle, IntPtr.Zero);
                if (RenderCtx != IntPtr.Zero)
                {
                    try { RenderNative.render_resize(RenderCtx); } catch { }
                }
                // The base handler is skipped, so OnPaint never runs for this panel.
                return;
            }
            if (m.Msg == WM_SIZE)
            {
                // 尺寸变化时同样清除更新区域并通知渲染器重布局
                ValidateRect(Handle, IntPtr.Zero);
                if (RenderCtx != IntPtr.Zero)
                {
                    try { RenderNative.render_resize(RenderCtx); } catch { }
                }
                // Unlike WM_PAINT, the base handler still runs so WinForms layout and Resize
                // events happen.
                base.WndProc(ref m);
                return;
            }

            if (m.Msg == WM_IME_REQUEST)
            {
                if (TryHandleImeRequest(ref m)) return;
                base.WndProc(ref m);
                return;
            }

            if (m.Msg == WM_IME_SETCONTEXT)
            {
                // The base handler runs first. When the window is being activated (wParam 1), the
                // owned context is re-associated so IME input uses the context positioned here.
                base.WndProc(ref m);
                if (m.WParam.ToInt32() == 1 && _imeContextOwned != IntPtr.Zero)
                {
                    ImmAssociateContext(Handle, _imeContextOwned);
                }
                return;
            }

            if (m.Msg == WM_IME_STARTCOMPOSITION)
            {
                IsComposing = true;
                // Composition start begins the repositioning loop right away rather than waiting
                // for the first composition string.
                StartImeRepositionTimer();
                base.WndProc(ref m);
                return;
            }

            if (m.Msg == WM_IME_NOTIFY)
            {
                var subMessage = m.WParam.ToInt32();
                if (subMessage == IMN_OPENCANDIDATE || subMessage == IMN_CHANGECANDIDATE)
                {
                    // The windows are repositioned whenever the candidate list opens or changes.
                    UpdateImeCompositionWindow();
                }
                base.WndProc(ref m);
                return;
            }

            if (m.Msg == WM_IME_COMPOSITION)
            {
                var flags = (int)m.LParam;
                // A composition update without a result still marks composing, which restarts the
                // timer if it was stopped.
                if ((flags & GCS_COMPSTR) != 0 && (flags & GCS_RESULTSTR) == 0)
                {
                    IsComposing = true;
                    StartImeRepositionTimer();
                }

                if ((flags & GCS_RESULTSTR) != 0)
                {
                    var releaseContext = _imeContextOwned == IntPtr.Zero;
                    var himc = _imeContextOwned != IntPtr.Zero ? _imeContextOwned : ImmGetContext(Handle);
                    if (himc != IntPtr.Zero)
                    {
                        try
                        {
                            // The first call returns the result length in bytes, and the second
                            // fills the buffer, which is decoded as UTF-16. Example: a
                            // two-character result gives len 4.
                            var len = ImmGetCompositionString(himc, GCS_RESULTSTR, null, 0);
                            if (len > 0)
                            {
                                var buf = new byte[len];
                                ImmGetCompositionString(himc, GCS_RESULTSTR, buf, len);
                                var text = Encoding.Unicode.GetString(buf);
                                if (!string.IsNullOrEmpty(text)) TextCommitted?.Invoke(text);
                            }
                        }
                        finally
                        {
                            if (releaseContext) ImmReleaseContext(Handle, himc);
                        }
                    }

                    // The base handler is not called for a result, so TextCommitted is the only
                    // path the committed text takes.
                    StopImeRepositionTimer();
                    IsComposing = false;
                    return;
                }

                base.WndProc(ref m);
                return;
            }

            if (m.Msg == WM_IME_ENDCOMPOSITION)
            {
                StopImeRepositionTimer();
                IsComposing = false;
                base.WndProc(ref m);
                return;
            }

            // WM_CHAR is ignored while composing so IME output is not delivered twice.
            if (m.Msg == WM_CHAR && !IsComposing)
            {
                var ch = (char)(int)m.WParam;
                // Control characters below 32 and DEL (127) fall through to the base handler.
                if (ch >= 32 && ch != 127)
                {
                    // A character outside the basic plane comes as two WM_CHARs; the high half is
                    // held until the low half arrives, and the pair is committed as one string.
                    if (char.IsHighSurrogate(ch))
                    {
                        _pendingHighSurrogate = ch;
                        return;
                    }
                    // A low surrogate that arrives with no high half waiting is sent on its own.
                    TextCommitted?.Invoke(char.IsLowSurrogate(ch) && _pendingHighSurrogate != '\0' ? new string(new[] { _pendingHighSurrogate, ch }) : ch.ToString());
                    _pendingHighSurrogate = '\0';
                    return;
                }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// The native structs rely on C#'s default sequential layout, so their field order must
        /// match the Win32 structures that Marshal reads and writes.
        /// </summary>
        private struct NativePoint
        {
            public int X;
            public int Y;
        }

        private struct NativeRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        private struct COMPOSITIONFORM
        {
            public uint dwStyle;
            public NativePoint ptCurrentPos;
            public NativeRect rcArea;
        }

        private struct CANDIDATEFORM
        {
            public uint dwIndex;
            public uint dwStyle;
            public NativePoint ptCurrentPos;
            public NativeRect rcArea;
        }

        /// <summary>
        /// dwSize is filled from Marshal.SizeOf of this struct before the struct is written back
        /// into the caller's buffer.
        /// </summary>
        private struct IMECHARPOSITION
        {
            public uint dwSize;
            public uint dwCharPos;
            public int ptX;
            public int ptY;
            public uint cLineHeight;
            public int rcDocLeft;
            public int rcDocTop;
            public int rcDocRight;
            public int rcDocBottom;
        }
    }
}
