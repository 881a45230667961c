/*
 * Runs one mirroring session for one phone over adb. Connect pushes the server jar and opens a
 * reverse tunnel, or a forward one when reverse fails. It then starts the server through an adb
 * shell and opens the video, optional audio and control sockets in that fixed order. The device
 * name and video header are read synchronously; after that, background threads take over: video
 * and audio packets go to native decoder contexts under their own locks, and messages coming back
 * on the control stream are drained. Input travels the other way through Send, which writes
 * serialized ControlMsg bytes under a lock. Disconnected fires at most once per session, whether
 * the server exits, a stream ends or a write fails, while Dispose closes everything silently. The
 * owner sets RenderContext and AudioContext whenever views are ready, and the cached config and
 * key frame are replayed at that moment.
 */
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Zenvitor.ZalveTec.GroupControl
{
    /// <summary>
    /// 单台手机的 scrcpy 客户端：经 adb 推送并启动设备端服务端，建立隧道，读取视频 / 音频并交给
    /// RenderNative，经控制通道下发触控、滚动、按键、文字与剪贴板。
    /// </summary>
    public sealed class ControlDevice : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ControlDevice));

        private const string DeviceServerPath = "/data/local/tmp/scrcpy-server.jar";
        /// <summary>
        /// The top two bits of a packet's 64-bit pts field are flags and the rest is the timestamp.
        /// The whole value is passed to the native side unchanged.
        /// </summary>
        private const ulong PacketFlagConfig = 1UL << 63;
        private const ulong PacketFlagKeyFrame = 1UL << 62;
        /// <summary>
        /// The device name arrives as a fixed 64-byte field padded with zero bytes.
        /// </summary>
        private const int DeviceNameFieldLength = 64;
        /// <summary>
        /// Bounds each wait for a connection and the initial header read.
        /// </summary>
        private const int ConnectTimeoutMs = 10000;
        private const uint CodecH264 = 0x68323634;

        /// <summary>
        /// Three separate locks, so writes to the control socket, the video context with its cached
        /// packets, and the audio context with its cached config never block one another.
        /// </summary>
        private readonly object _sendLock = new object();
        private readonly object _videoLock = new object();
        private readonly object _audioLock = new object();

        private TcpListener _listener;
        private TcpClient _videoSocket;
        private TcpClient _audioSocket;
        private TcpClient _controlSocket;
        private NetworkStream _controlStream;
        private Process _serverProcess;
        private Thread _videoThread;
        private Thread _audioThread;
        private Thread _controlThread;
        private string _socketName;
        private int _port;
        private bool _forwardTunnel;
        private uint _videoCodec;

        /// <summary>
        /// Volatile because the reader threads, the server's exit callback and callers of
        /// IsConnected read them without locks.
        /// </summary>
        private volatile bool _connected;
        private volatile bool _disposed;
        /// <summary>
        /// Each is set once with Interlocked.Exchange, so the Disconnected and FirstFrameReceived
        /// events and Dispose each run at most once, even when several threads race.
        /// </summary>
        private int _disconnectRaised;
        private int _firstFrameRaised;
        private int _disposeStarted;

        private IntPtr _renderContext;
        private IntPtr _audioContext;
        // The codec config packet and the latest key frame, replayed when a render context is set,
        // since the surface is bound only after the first frame has already gone by.
        private byte[] _videoConfig;
        /// <summary>
        /// The full 64-bit pts field is kept with each cached packet, so a replay feeds it exactly
        /// as it was received.
        /// </summary>
        private ulong _videoConfigPtsFlags;
        private byte[] _lastKeyFrame;
        private ulong _lastKeyFramePtsFlags;
        private byte[] _audioConfig;
        private ulong _audioConfigPtsFlags;
        /// <summary>
        /// Limits the missing-native-library error to one log entry per device.
        /// </summary>
        private bool _nativeMissingLogged;

        public string Serial { get; }
        public ScrcpySettings Settings { get; set; }
        public string LastError { get; private set; }
        public bool IsConnected => _connected && !_disposed;
        /// <summary>
        /// Size of the device's video frame. Touch and scroll positions are sent in this coordinate
        /// space, and VideoLoop updates it when a new H.264 config reveals a new size.
        /// </summary>
        public int FrameWidth { get; private set; }
        public int FrameHeight { get; private set; }
        public string DeviceName { get; private set; }

        /// <summary>
        /// Raised once, from the video thread, on the first non-config packet, with the frame size
        /// narrowed to ushort.
        /// </summary>
        public event Action<ushort, ushort> FirstFrameReceived;
        /// <summary>
        /// Raised at most once, on whichever thread noticed the end: a reader thread, the server
        /// exit callback or a caller of Send.
        /// </summary>
        public event Action<ControlDevice> Disconnected;

        public ControlDevice(string serial)
        {
            Serial = serial;
        }

        public IntPtr RenderContext
        {
            get { return _renderContext; }
            set
            {
                // Held under the video lock so a replay cannot interleave with a packet being fed
                // by VideoLoop. Setting zero detaches decoding, and packets that arrive meanwhile
                // are only cached, not queued.
                lock (_videoLock)
                {
                    _renderContext = value;
                    if (value == IntPtr.Zero) return;
                    // Config first, then the last key frame, so a decoder bound mid-stream can
                    // start at once instead of waiting for the next key frame. The packets in
                    // between are not replayed.
                    if (_videoConfig != null) FeedVideoLocked(_videoConfig, _videoConfigPtsFlags);
                    if (_lastKeyFrame != null) FeedVideoLocked(_lastKeyFrame, _lastKeyFramePtsFlags);
                }
            }
        }

        public IntPtr AudioContext
        {
            get { return _audioContext; }
            set
            {
                lock (_audioLock)
                {
                    _audioContext = value;
                    // Audio has no key frames to replay, only the codec config.
                    if (value != IntPtr.Zero && _audioConfig != null) FeedAudioLocked(_audioConfig, _audioConfigPtsFlags);
                }
            }
        }

        /// <summary>
        /// 在 exe 旁的 Usb 目录中查找设备端服务端文件（scrcpy-server 或 scrcpy-server-vX.Y）。版本取自文件名后缀，
        /// 没有后缀时取 Usb\scrcpy.exe --version 的第一行。
        /// </summary>
        public static bool TryResolveServerInfo(out string serverPath, out string serverVersion)
        {
            serverPath = null;
            serverVersion = null;
            try
            {
                var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Usb");
                if (!Directory.Exists(dir)) return false;
                // Matches scrcpy-server and scrcpy-server.jar, with or without a -v suffix;
                // scrcpy-server-v3.1 gives version 3.1.
                var nameRx = new Regex(@"^scrcpy-server(-v(?<ver>\d[\w.\-]*?))?(\.jar)?$", RegexOptions.IgnoreCase);
                // Files are tried in ordinal name order, ignoring case, and the first that matches
                // and yields a version wins. A file with no version suffix is skipped when the exe
                // gives no version either.
                foreach (var file in Directory.GetFiles(dir, "scrcpy-server*").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    var m = nameRx.Match(Path.GetFileName(file));
                    if (!m.Success) continue;
                    var ver = m.Groups["ver"].Success ? m.Groups["ver"].Value : ReadScrcpyExeVersion(dir);
                    if (string.IsNullOrEmpty(ver)) continue;
                    serverPath = file;
                    serverVersion = ver;
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error("[ControlDevice] resolve server failed", ex);
            }
            return false;
        }

        private static string ReadScrcpyExeVersion(string dir)
        {
            var exe = Path.Combine(dir, "scrcpy.exe");
            if (!File.Exists(exe)) return null;
            try
            {
                using (var p = Process.Start(new ProcessStartInfo(exe, "--version")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                }))
                {
                    // First line: "scrcpy 3.1 <https://...>"
                    var first = p.StandardOutput.ReadLine() ?? "";
                    // The line was read before waiting, so a process that hangs after printing
                    // still gives its version; it is killed after 5 seconds.
                    if (!p.WaitForExit(5000)) try { p.Kill(); } catch { }
                    var m = Regex.Match(first, @"^scrcpy\s+(\S+)");
                    return m.Success ? m.Groups[1].Value : null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// push → 隧道（先 reverse，失败再 forward）→ 启动服务端 → 建立视频 / 音频 / 控制连接 → 读设备名与视频头 →
        /// 启动读线程。失败返回 false 并设置 LastError，由调用方 Dispose。
        /// </summary>
        public Task<bool> ConnectAsync(string serverPath, int port, string serverVersion)
        {
            return Task.Run(() =>
            {
                try
                {
                    return Connect(serverPath, port, serverVersion);
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                    log.Error($"[ControlDevice] connect failed, serial={Serial}", ex);
                    return false;
                }
            });
        }

        private bool Connect(string serverPath, int port, string serverVersion)
        {
            // Without settings, the defaults of a new ScrcpySettings apply.
            var settings = Settings ?? new ScrcpySettings();
            _port = port;

            // The jar is pushed to the fixed device path on every connect, with up to 30 seconds
            // allowed.
            if (AdbHelper.Run(30000, out var pushOut, "-s", Serial, "push", serverPath, DeviceServerPath) != 0)
                return Fail("push failed: " + pushOut.Trim());

            // A random positive session id makes the abstract socket name unique to this session,
            // and the same 8-digit hex form is passed to the server as scid. Example: 255 gives
            // scrcpy_000000ff.
            int scid = new Random().Next(1, int.MaxValue);
            _socketName = "scrcpy_" + scid.ToString("x8");

            // reverse: this side listens and the device connects; forward: the device listens.
            _listener = new TcpListener(IPAddress.Loopback, port);
            // The listener starts before the reverse command, so the port is open by the time the
            // server connects.
            _listener.Start();
            if (AdbHelper.Run(5000, out var revOut, "-s", Serial, "reverse", "localabstract:" + _socketName, "tcp:" + port) != 0)
            {
                // When reverse fails, the listener is dropped and the forward direction is tried;
                // both outputs end up in the error text.
                _listener.Stop();
                _listener = null;
                if (AdbHelper.Run(5000, out var fwdOut, "-s", Serial, "forward", "tcp:" + port, "localabstract:" + _socketName) != 0)
                    return Fail("tunnel failed: " + revOut.Trim() + " / " + fwdOut.Trim());
                _forwardTunnel = true;
            }

            // Everything goes on one adb shell command line. The version follows the class name,
            // and scid matches the socket name above.
            var args = new System.Collections.Generic.List<string>
            {
                "-s", Serial, "shell", "CLASSPATH=" + DeviceServerPath, "app_process", "/", "com.genymobile.scrcpy.Server",
                serverVersion, "scid=" + scid.ToString("x8"), "log_level=info",
                "audio=" + (settings.AudioEnabled ? "true" : "false"), "control=true",
            };
            if (_forwardTunnel) args.Add("tunnel_forward=true");
            // A 0 setting means the server default, so it is left out.
            if (settings.MaxSize > 0) args.Add("max_size=" + settings.MaxSize);
            if (settings.MaxFps > 0) args.Add("max_fps=" + settings.MaxFps);
            if (settings.VideoBitRate > 0) args.Add("video_bit_rate=" + settings.VideoBitRate);

            // The server's output is logged through OnServerOutput, which also feeds LastError
            // while the connection is being set up.
            _serverProcess = AdbHelper.StartProcess(args.ToArray());
            _serverProcess.OutputDataReceived += OnServerOutput;
            _serverProcess.ErrorDataReceived += OnServerOutput;
            _serverProcess.EnableRaisingEvents = true;
            // Exited fires on another thread. OnRemoteClosed ignores it until _connected is set,
            // so an exit during connect is checked again at the end.
            _serverProcess.Exited += (s, e) => OnRemoteClosed("server exited");
            _serverProcess.BeginOutputReadLine();
            _serverProcess.BeginErrorReadLine();

            // Sockets open in a fixed order: video, then audio when enabled, then control. Each
            // socket's role is known only from that order.
            if (_forwardTunnel)
            {
                _videoSocket = ConnectForward(true);
                if (_videoSocket == null) return Fail("video connection failed");
                if (settings.AudioEnabled) _audioSocket = ConnectForward(false);
                _controlSocket = ConnectForward(false);
            }
            else
            {
                _videoSocket = Accept();
                if (_videoSocket == null) return Fail("video connection failed");
                if (settings.AudioEnabled) _audioSocket = Accept();
                _controlSocket = Accept();
                // All expected connections are in, so the listener is closed.
                _listener.Stop();
                _listener = null;
            }
            if (_controlSocket == null || (settings.AudioEnabled && _audioSocket == null))
                return Fail("control/audio connection failed");
            // The tunnel is removed as soon as all sockets are open; the sockets are used from
            // here on without it.
            RemoveTunnel();

            var video = _videoSocket.GetStream();
            // The timeout applies only to the header reads. It is then reset to 0 (infinite) so
            // the reader thread can wait for frames indefinitely.
            _videoSocket.ReceiveTimeout = ConnectTimeoutMs;
            var name = ReadExact(video, DeviceNameFieldLength);
            DeviceName = Encoding.UTF8.GetString(name).TrimEnd('\0');
            // The 12-byte header holds codec id, width and height, each a 4-byte big-endian
            // integer; bytes 00 00 04 38 give 1080.
            var header = ReadExact(video, 12);
            _videoCodec = (uint)ReadBE(header, 0, 4);
            FrameWidth = (int)ReadBE(header, 4, 4);
            FrameHeight = (int)ReadBE(header, 8, 4);
            _videoSocket.ReceiveTimeout = 0;

            if (_disposed)
            {
                // Dispose ran while connecting, before these sockets existed.
                CloseResources();
                return Fail("disposed while connecting");
            }
            _controlStream = _controlSocket.GetStream();
            // _connected is set before the threads start, so their first OnRemoteClosed is not
            // ignored.
            _connected = true;
            _videoThread = StartThread(VideoLoop, "video");
            if (_audioSocket != null) _audioThread = StartThread(AudioLoop, "audio");
            _controlThread = StartThread(ControlLoop, "control");
            // Catches a server that exited before _connected was set, when the Exited handler
            // returned early.
            if (_serverProcess.HasExited) OnRemoteClosed("server exited");
            return true;
        }

        private bool Fail(string error)
        {
            // The server's last output line, if any, tells why.
            LastError = LastError == null ? error : error + " (" + LastError + ")";
            log.Error($"[ControlDevice] connect failed, serial={Serial}, err={error}");
            return false;
        }

        private void OnServerOutput(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Data)) return;
            log.Info($"[ControlDevice] {Serial} server: {e.Data}");
            // Before the connection is up, every line replaces LastError, so the most recent
            // server message explains a failed connect. Afterwards only lines containing ERROR do.
            if (e.Data.IndexOf("ERROR", StringComparison.OrdinalIgnoreCase) >= 0 || !_connected)
                LastError = e.Data;
        }

        private TcpClient Accept()
        {
            // Polling every 200 ms lets the wait end early on Dispose or server exit. After a null
            // return, the pending accept is left to end when the listener stops.
            var task = _listener.AcceptTcpClientAsync();
            var deadline = DateTime.UtcNow.AddMilliseconds(ConnectTimeoutMs);
            // A server that exits early (e.g. a version mismatch) never connects: stop waiting then.
            while (!task.Wait(200))
            {
                if (DateTime.UtcNow > deadline || _disposed || _serverProcess.HasExited) return null;
            }
            return task.Result;
        }

        /// <summary>forward 隧道：adb 先接受连接，服务端就绪后才有数据，所以首个连接以收到 1 字节占位为准并重试。</summary>
        private TcpClient ConnectForward(bool expectDummyByte)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(ConnectTimeoutMs);
            while (DateTime.UtcNow < deadline && !_disposed)
            {
                var c = new TcpClient();
                try
                {
                    c.Connect(IPAddress.Loopback, _port);
                    if (!expectDummyByte) return c;
                    // Only a zero byte counts. Anything else, end of stream or an error closes
                    // this attempt and retries after 100 ms until the deadline.
                    if (c.GetStream().ReadByte() == 0) return c;
                }
                catch (SocketException) { }
                catch (IOException) { }
                c.Close();
                Thread.Sleep(100);
            }
            return null;
        }

        private void RemoveTunnel()
        {
            // A null socket name means no tunnel or one already removed, so the second call
            // (Connect, then Dispose) does nothing.
            if (_socketName == null) return;
            if (_forwardTunnel)
                AdbHelper.Run(5000, out _, "-s", Serial, "forward", "--remove", "tcp:" + _port);
            else
                AdbHelper.Run(5000, out _, "-s", Serial, "reverse", "--remove", "localabstract:" + _socketName);
            _socketName = null;
        }

        private Thread StartThread(ThreadStart body, string name)
        {
            // Background threads, so they never keep the process alive.
            var t = new Thread(body) { IsBackground = true, Name = "ControlDevice-" + name + "-" + Serial };
            t.Start();
            return t;
        }

        // ---------- 读线程 ----------

        private void VideoLoop()
        {
            try
            {
                var s = _videoSocket.GetStream();
                while (!_disposed)
                {
                    // Each packet is an 8-byte pts-and-flags field and a 4-byte payload length,
                    // both big-endian, followed by the payload.
                    var hdr = ReadExact(s, 12);
                    ulong ptsFlags = ReadBE(hdr, 0, 8);
                    var data = ReadExact(s, (int)ReadBE(hdr, 8, 4));
                    bool config = (ptsFlags & PacketFlagConfig) != 0;
                    lock (_videoLock)
                    {
                        if (config)
                        {
                            // After a rotation the server starts a new session with a new config
                            // packet; touches must carry the new frame size or the device drops them.
                            if (_videoCodec == CodecH264 && TryParseH264Size(data, out int w, out int h))
                            {
                                FrameWidth = w;
                                FrameHeight = h;
                            }
                            _videoConfig = data;
                            _videoConfigPtsFlags = ptsFlags;
                            // A new config invalidates the cached key frame, which belongs to the
                            // previous stream.
                            _lastKeyFrame = null;
                        }
                        else if ((ptsFlags & PacketFlagKeyFrame) != 0)
                        {
                            _lastKeyFrame = data;
                            _lastKeyFramePtsFlags = ptsFlags;
                        }
                        FeedVideoLocked(data, ptsFlags);
                    }
                    // Config packets do not count as the first frame, and the event fires outside
                    // the video lock.
                    if (!config && Interlocked.Exchange(ref _firstFrameRaised, 1) == 0)
                    {
                        try { FirstFrameReceived?.Invoke((ushort)FrameWidth, (ushort)FrameHeight); }
                        catch (Exception ex) { log.Error("[ControlDevice] FirstFrameReceived handler failed", ex); }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException || ex is InvalidOperationException)
            {
            }
            // Reached on any of the listed errors, or when Dispose ends the loop; OnRemoteClosed
            // ignores the Dispose case.
            OnRemoteClosed("video stream ended");
        }

        private void AudioLoop()
        {
            try
            {
                var s = _audioSocket.GetStream();
                // The stream opens with a 4-byte codec id before any packet.
                uint codec = (uint)ReadBE(ReadExact(s, 4), 0, 4);
                // 0: audio disabled on the device (e.g. Android < 11); 1: capture error. Video goes on.
                if (codec == 0 || codec == 1)
                {
                    log.Info($"[ControlDevice] {Serial} no audio, codec={codec}");
                    return;
                }
                // Unlike video and control, an ended audio stream does not report a disconnect.
                while (!_disposed)
                {
                    var hdr = ReadExact(s, 12);
                    ulong ptsFlags = ReadBE(hdr, 0, 8);
                    var data = ReadExact(s, (int)ReadBE(hdr, 8, 4));
                    lock (_audioLock)
                    {
                        if ((ptsFlags & PacketFlagConfig) != 0)
                        {
                            _audioConfig = data;
                            _audioConfigPtsFlags = ptsFlags;
                        }
                        FeedAudioLocked(data, ptsFlags);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException || ex is InvalidOperationException)
            {
            }
        }

        /// <summary>丢弃设备发回的消息：CLIPBOARD(0)、ACK_CLIPBOARD(1)、UHID_OUTPUT(2)。</summary>
        private void ControlLoop()
        {
            try
            {
                var s = _controlSocket.GetStream();
                var buf = new byte[4096];
                while (!_disposed)
                {
                    // Each message starts with a one-byte type; -1 means the stream ended.
                    int type = s.ReadByte();
                    if (type < 0) break;
                    switch (type)
                    {
                        // Clipboard carries a 4-byte length and then text, which is skipped. The
                        // ack is 8 bytes. UHID output is a 2-byte id, a 2-byte length, then the
                        // data.
                        case 0: ReadExact(s, (int)ReadBE(ReadExact(s, 4), 0, 4)); break;
                        case 1: ReadExact(s, 8); break;
                        case 2: ReadExact(s, 2); ReadExact(s, (int)ReadBE(ReadExact(s, 2), 0, 2)); break;
                        default:
                            // Unknown message: its length is unknown, so the rest of the stream is discarded.
                            while (s.Read(buf, 0, buf.Length) > 0) { }
                            break;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException || ex is InvalidOperationException)
            {
            }
            OnRemoteClosed("control stream ended");
        }

        private void FeedVideoLocked(byte[] data, ulong ptsFlags)
        {
            // Called only under the matching lock, so the context cannot be swapped or detached
            // mid-call.
            if (_renderContext == IntPtr.Zero) return;
            try
            {
                RenderNative.render_feed_video(_renderContext, data, data.Length, ptsFlags);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is TypeInitializationException)
            {
                LogNativeMissing(ex);
            }
        }

        private void FeedAudioLocked(byte[] data, ulong ptsFlags)
        {
            if (_audioContext == IntPtr.Zero) return;
            try
            {
                RenderNative.audio_feed(_audioContext, data, data.Length, ptsFlags);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is TypeInitializationException)
            {
                LogNativeMissing(ex);
            }
        }

        private void LogNativeMissing(Exception ex)
        {
            if (_nativeMissingLogged) return;
            _nativeMissingLogged = true;
            log.Error("[ControlDevice] wxmedialight unavailable", ex);
        }

        private void OnRemoteClosed(string reason)
        {
            // Only a session that was up reports its end, and only once; Dispose ends it silently.
            if (!_connected || _disposed) return;
            if (Interlocked.Exchange(ref _disconnectRaised, 1) != 0) return;
            _connected = false;
            // Keeps an earlier, more specific error such as a server message.
            LastError = LastError ?? reason;
            log.Info($"[ControlDevice] disconnected, serial={Serial}, reason={reason}");
            // Handlers run on the thread that noticed the end, and their exceptions are logged so
            // a reader thread does not die from them.
            try { Disconnected?.Invoke(this); }
            catch (Exception ex) { log.Error("[ControlDevice] Disconnected handler failed", ex); }
        }

        // ---------- 控制消息 ----------

        private void Send(byte[] msg)
        {
            // Input is dropped when not connected, including before Connect finishes and after
            // Dispose.
            if (msg == null || !IsConnected) return;
            // The lock keeps messages written from several threads from interleaving their bytes
            // on the stream.
            lock (_sendLock)
            {
                try
                {
                    _controlStream.Write(msg, 0, msg.Length);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
                {
                    // A failed write ends the session just as a failed read would.
                    OnRemoteClosed("control write failed");
                }
            }
        }

        public void SendTouch(AndroidMotionEventAction action, int x, int y, float pressure, uint actionButton, uint buttons)
        {
            // Coordinates are in the device frame space, and the current frame size is sent with
            // them.
            Send(ControlMsg.SerializeTouch(action, ControlMsg.POINTER_ID_GENERIC_FINGER, x, y,
                (ushort)FrameWidth, (ushort)FrameHeight, pressure, actionButton, buttons));
        }

        /// <summary>把主控画面坐标（srcW×srcH）换算到本机画面后发送。</summary>
        public void SendTouchScaled(AndroidMotionEventAction action, int x, int y, int srcW, int srcH, float pressure, uint actionButton, uint buttons)
        {
            // A zero or negative master size would divide by zero, so the input is dropped.
            if (srcW <= 0 || srcH <= 0) return;
            // The product is computed in long to avoid int overflow. Example: x 540 on a 1080-wide
            // master with FrameWidth 720 gives 540 * 720 / 1080 = 360.
            SendTouch(action, (int)((long)x * FrameWidth / srcW), (int)((long)y * FrameHeight / srcH), pressure, actionButton, buttons);
        }

        public void SendScroll(int x, int y, short hScroll, short vScroll, uint buttons)
        {
            Send(ControlMsg.SerializeScroll(x, y, (ushort)FrameWidth, (ushort)FrameHeight, hScroll, vScroll, buttons));
        }

        public void SendScrollScaled(int x, int y, int srcW, int srcH, short hScroll, short vScroll, uint buttons)
        {
            if (srcW <= 0 || srcH <= 0) return;
            // Same scaling as SendTouchScaled.
            SendScroll((int)((long)x * FrameWidth / srcW), (int)((long)y * FrameHeight / srcH), hScroll, vScroll, buttons);
        }

        public void SendKeycode(AndroidKeyEventAction action, int keycode, int repeat, int metastate)
        {
            Send(ControlMsg.SerializeKeycode(action, keycode, repeat, metastate));
        }

        /// <summary>INJECT_TEXT，按 UTF-8 字节上限切段发送。</summary>
        public void SendText(string text)
        {
            // Each chunk is a separate message, so long text arrives in several injections.
            foreach (var chunk in ControlMsg.SplitUtf8TextChunks(text, ControlMsg.InjectTextMaxUtf8Bytes))
                Send(ControlMsg.SerializeInjectText(chunk));
        }

        public void SetClipboard(string text, bool paste)
        {
            Send(ControlMsg.SerializeSetClipboard(text, paste));
        }

        // ---------- 释放 ----------

        public void Dispose()
        {
            // Only the first call does the work. Later or concurrent calls return at once,
            // possibly before the first has finished.
            if (Interlocked.Exchange(ref _disposeStarted, 1) != 0) return;
            // The flags go down before anything is closed, so readers and OnRemoteClosed treat the
            // resulting errors as a quiet stop.
            _disposed = true;
            _connected = false;
            CloseResources();
            // The readers are stopped before returning: the views destroy the native contexts soon after.
            foreach (var t in new[] { _videoThread, _audioThread, _controlThread })
            {
                // A reader thread may call Dispose itself, for example from a Disconnected
                // handler, so a thread never joins itself. Each join waits at most one second.
                if (t != null && t != Thread.CurrentThread) t.Join(1000);
            }
            try { RemoveTunnel(); } catch { }
            try { _serverProcess?.Dispose(); } catch { }
        }

        private void CloseResources()
        {
            try { _listener?.Stop(); } catch { }
            // Closing the sockets is what unblocks reader threads waiting in Read.
            foreach (var s in new[] { _videoSocket, _audioSocket, _controlSocket })
            {
                try { s?.Close(); } catch { }
            }
            try
            {
                if (_serverProcess != null && !_serverProcess.HasExited) _serverProcess.Kill();
            }
            catch { }
        }

        // ---------- 工具 ----------

        /// <summary>从 H.264 配置包（Annex B，含 SPS）读出裁剪后的画面宽高。</summary>
        internal static bool TryParseH264Size(byte[] config, out int width, out int height)
        {
            width = height = 0;
            // Find the SPS NAL unit (type 7) after a 00 00 01 start code.
            int start = -1;
            // Scans for the first 00 00 01 start code followed by an SPS header byte. Four-byte
            // start codes also match, because their leading zero is simply passed over.
            for (int i = 0; i + 3 < config.Length; i++)
            {
                if (config[i] == 0 && config[i + 1] == 0 && config[i + 2] == 1 && (config[i + 3] & 0x1F) == 7)
                {
                    start = i + 4;
                    break;
                }
            }
            if (start < 0) return false;
            // Drop emulation prevention bytes (00 00 03 → 00 00).
            var rbsp = new System.Collections.Generic.List<byte>();
            for (int i = start; i < config.Length; i++)
            {
                // The SPS ends at the next start code.
                if (i + 2 < config.Length && config[i] == 0 && config[i + 1] == 0 && config[i + 2] == 1) break;
                // Skips a 03 that follows two zero bytes; for example, 00 00 03 01 becomes 00 00
                // 01.
                if (i >= start + 2 && config[i] == 3 && config[i - 1] == 0 && config[i - 2] == 0) continue;
                rbsp.Add(config[i]);
            }
            // Any read past the end throws IndexOutOfRangeException, which is caught below as a
            // parse failure.
            var b = new BitReader(rbsp.ToArray());
            try
            {
                int profile = b.Bits(8);
                b.Bits(16); // constraint flags, level
                b.Ue(); // seq_parameter_set_id
                int chromaFormat = 1;
                // These profiles carry chroma format, bit depth and scaling matrix fields before
                // the common part. All other profiles default to chroma format 1 (4:2:0).
                if (profile == 100 || profile == 110 || profile == 122 || profile == 244 || profile == 44 || profile == 83
                    || profile == 86 || profile == 118 || profile == 128 || profile == 138 || profile == 139 || profile == 134 || profile == 135)
                {
                    chromaFormat = b.Ue();
                    if (chromaFormat == 3) b.Bits(1);
                    b.Ue(); b.Ue(); b.Bits(1); // bit depths, qpprime_y_zero_transform_bypass
                    if (b.Bits(1) == 1) // seq_scaling_matrix_present
                    {
                        // Scaling lists are parsed only to skip their bits: 6 lists of 16 entries,
                        // then 64-entry lists (2, or 6 for 4:4:4).
                        for (int i = 0; i < (chromaFormat != 3 ? 8 : 12); i++)
                        {
                            if (b.Bits(1) == 0) continue;
                            int size = i < 6 ? 16 : 64, last = 8, next = 8;
                            for (int j = 0; j < size && next != 0; j++)
                            {
                                // The delta is added modulo 256, and a next value of zero ends the
                                // list early.
                                next = (last + b.Se() + 256) % 256;
                                if (next != 0) last = next;
                            }
                        }
                    }
                }
                b.Ue(); // log2_max_frame_num_minus4
                int pocType = b.Ue();
                if (pocType == 0) b.Ue();
                else if (pocType == 1)
                {
                    b.Bits(1); b.Se(); b.Se();
                    int n = b.Ue();
                    for (int i = 0; i < n; i++) b.Se();
                }
                b.Ue(); b.Bits(1); // max_num_ref_frames, gaps_in_frame_num_allowed
                // Sizes are coded minus one, in macroblocks of 16 pixels.
                int wMbs = b.Ue() + 1;
                int hMapUnits = b.Ue() + 1;
                int frameMbsOnly = b.Bits(1);
                if (frameMbsOnly == 0) b.Bits(1);
                b.Bits(1); // direct_8x8_inference
                int cropL = 0, cropR = 0, cropT = 0, cropB = 0;
                if (b.Bits(1) == 1)
                {
                    cropL = b.Ue(); cropR = b.Ue(); cropT = b.Ue(); cropB = b.Ue();
                }
                int cropX = chromaFormat == 0 || chromaFormat == 3 ? 1 : 2;
                // Crop units are 2 horizontally for 4:2:0 and 4:2:2, and 2 vertically for 4:2:0,
                // doubled for field coding.
                int cropY = (chromaFormat == 1 ? 2 : 1) * (2 - frameMbsOnly);
                width = wMbs * 16 - cropX * (cropL + cropR);
                // Example: 1080p is coded as 120×68 macroblocks (1920×1088) with frame_mbs_only 1
                // and crop bottom 4 at 4:2:0, giving 1088 − 2 × 4 = 1080.
                height = (2 - frameMbsOnly) * hMapUnits * 16 - cropY * (cropT + cropB);
                return width > 0 && height > 0;
            }
            catch (IndexOutOfRangeException)
            {
                return false;
            }
        }

        private sealed class BitReader
        {
            private readonly byte[] _data;
            private int _pos;

            public BitReader(byte[] data) { _data = data; }

            /// <summary>
            /// Reads n bits, most significant first, advancing a bit cursor; byte 0xA0 read with
            /// Bits(3) gives 5.
            /// </summary>
            public int Bits(int n)
            {
                int v = 0;
                for (int i = 0; i < n; i++, _pos++)
                    v = (v << 1) | ((_data[_pos >> 3] >> (7 - (_pos & 7))) & 1);
                return v;
            }

            public int Ue()
            {
                int zeros = 0;
                while (Bits(1) == 0) zeros++;
                // Exp-Golomb: count the leading zeros, then read that many more bits; bits 00111
                // give 3 + 3 = 6.
                return (1 << zeros) - 1 + Bits(zeros);
            }

            public int Se()
            {
                int k = Ue();
                // Maps 1, 2, 3, 4 to 1, -1, 2, -2.
                return (k & 1) == 1 ? (k + 1) / 2 : -(k / 2);
            }
        }

        private static byte[] ReadExact(Stream s, int count)
        {
            var buf = new byte[count];
            int off = 0;
            while (off < count)
            {
                int n = s.Read(buf, off, count - off);
                // Zero or fewer bytes means the peer closed, and the exception ends the reader
                // loops.
                if (n <= 0) throw new IOException("stream ended");
                off += n;
            }
            return buf;
        }

        private static ulong ReadBE(byte[] b, int offset, int count)
        {
            ulong v = 0;
            // Big-endian: bytes 01 02 give 258.
            for (int i = 0; i < count; i++) v = (v << 8) | b[offset + i];
            return v;
        }
    }
}
