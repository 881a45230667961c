/*
 * Wraps the adb executable that ships in the Usb folder beside the program. Run starts it through
 * StartProcess and collects the combined output and exit code under a timeout. Shell builds on Run
 * for device shell commands and returns their trimmed output only on exit code 0. The device
 * queries, the Wi-Fi connect helpers and text input all parse adb's printed text. A static
 * per-serial table records what was learned about each device's input method, so the slow check
 * runs once per serial, and CopyImeState carries it over when the same phone reappears under a new
 * serial.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Zenvitor.ZalveTec.GroupControl
{
    /// <summary>
    /// 调用程序自带的 Usb\adb.exe：设备列表、设备信息查询、Wi-Fi adb、服务端推送与隧道。
    /// </summary>
    public static class AdbHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AdbHelper));

        /// <summary>
        /// Component name of the keyboard input method that accepts the Base64 broadcast sent by
        /// SendCommittedText.
        /// </summary>
        private const string AdbKeyboardIme = "com.android.adbkeyboard/.AdbIME";

        public class AdbDeviceEntry
        {
            public string Serial { get; set; }
            public string Model { get; set; }
            /// <summary>与 GroupMirrorMgr 同一规则：序列号不含 ':' 即为 USB 连接。</summary>
            public bool IsUsb => !string.IsNullOrEmpty(Serial) && Serial.IndexOf(':') < 0;
        }

        /// <summary>每台设备（按 adb 序列号）的输入法状态：是否已检查、ADBKeyBoard 是否可用、是否已切换到它。</summary>
        private sealed class ImeState
        {
            public bool Checked;
            public bool AdbKeyboardAvailable;
            public bool AdbKeyboardSelected;
        }

        /// <summary>
        /// Keys compare without case, so serials that differ only in letter case share one entry.
        /// The dictionary itself is the lock for lookups and inserts.
        /// </summary>
        private static readonly Dictionary<string, ImeState> _imeStates = new Dictionary<string, ImeState>(StringComparer.OrdinalIgnoreCase);

        public static string AdbPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Usb", "adb.exe");

        /// <summary>
        /// 运行一次 adb 并等待结束；超时则结束进程并返回 -1。输出为 stdout 与 stderr 合并。
        /// </summary>
        internal static int Run(int timeoutMs, out string output, params string[] args)
        {
            output = "";
            var sb = new StringBuilder();
            try
            {
                using (var p = StartProcess(args))
                {
                    // The handlers run on thread-pool threads, stdout and stderr possibly at the
                    // same time, so appends are locked. Lines from the two streams interleave in
                    // arrival order.
                    p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (sb) sb.AppendLine(e.Data); };
                    p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (sb) sb.AppendLine(e.Data); };
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    if (!p.WaitForExit(timeoutMs))
                    {
                        // Kill can throw if the process has just exited on its own; that is
                        // ignored, and whatever output arrived so far is returned.
                        try { p.Kill(); } catch { }
                        lock (sb) output = sb.ToString();
                        log.Warn($"[Adb] timeout after {timeoutMs}ms: {string.Join(" ", args)}");
                        return -1;
                    }
                    // The parameterless wait lets the asynchronous readers finish the last lines.
                    p.WaitForExit();
                    lock (sb) output = sb.ToString();
                    return p.ExitCode;
                }
            }
            catch (Exception ex)
            {
                log.Error($"[Adb] run failed: {string.Join(" ", args)}", ex);
                output = ex.Message;
                return -1;
            }
        }

        /// <summary>启动 adb 但不等待（设备端服务端这类长时间运行的 shell）。输出须由调用方读取。</summary>
        internal static Process StartProcess(params string[] args)
        {
            // Arguments are joined into one command line, each passed through Quote. Output is
            // decoded as UTF-8 so device names and shell text outside ASCII survive.
            var psi = new ProcessStartInfo
            {
                FileName = AdbPath,
                Arguments = string.Join(" ", args.Select(Quote)),
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
            };
            return Process.Start(psi);
        }

        private static string Quote(string arg)
        {
            if (string.IsNullOrEmpty(arg)) return "\"\"";
            if (arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0) return arg;
            // Example: the argument my file becomes "my file", and any inner double quote is
            // escaped with a backslash.
            return "\"" + arg.Replace("\"", "\\\"") + "\"";
        }

        private static string Shell(string serial, int timeoutMs, params string[] command)
        {
            var args = new List<string> { "-s", serial, "shell" };
            args.AddRange(command);
            // Returns null both on a non-zero exit and on a timeout, and callers treat either as
            // no answer.
            return Run(timeoutMs, out var output, args.ToArray()) == 0 ? output.Trim() : null;
        }

        /// <summary><c>adb devices -l</c>：只返回状态为 device 的行，从不返回 null。</summary>
        public static List<AdbDeviceEntry> GetAdbDevices()
        {
            var list = new List<AdbDeviceEntry>();
            if (Run(5000, out var output, "devices", "-l") != 0) return list;
            foreach (var raw in output.Split('\n'))
            {
                var line = raw.Trim();
                // Skips the header line and the notices that begin with an asterisk.
                if (line.Length == 0 || line.StartsWith("List of devices") || line.StartsWith("*")) continue;
                var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // The second column is the state, so lines in any other state are dropped.
                // Example: 'abc123 device usb:1-1 model:X1' gives Serial abc123 and Model X1.
                if (parts.Length < 2 || parts[1] != "device") continue;
                var model = parts.FirstOrDefault(p => p.StartsWith("model:"));
                list.Add(new AdbDeviceEntry
                {
                    Serial = parts[0],
                    Model = model?.Substring("model:".Length),
                });
            }
            return list;
        }

        /// <summary>设备名：系统设置里的名称，其次市场名，最后型号。</summary>
        public static string GetDeviceName(string serial)
        {
            foreach (var cmd in new[] { new[] { "settings", "get", "global", "device_name" },
                                        new[] { "getprop", "ro.product.marketname" },
                                        new[] { "getprop", "ro.product.model" } })
            {
                var v = Shell(serial, 4000, cmd);
                // The literal text null counts as missing, like empty output or a failed command,
                // and the next source is tried.
                if (!string.IsNullOrEmpty(v) && v != "null") return v;
            }
            return null;
        }

        /// <summary>wlan 的 IPv4 地址（<c>ip route</c> 里 wlan 行的 src）；没有则为 null。</summary>
        public static string GetDeviceIp(string serial)
        {
            var route = Shell(serial, 4000, "ip", "route");
            if (string.IsNullOrEmpty(route)) return null;
            foreach (var line in route.Split('\n'))
            {
                // Only route lines that mention wlan are considered, and the first one with a src
                // field wins. Example: in '... dev wlan0 ... src A', the token after src, A, is
                // returned.
                if (line.IndexOf("wlan", StringComparison.Ordinal) < 0) continue;
                var parts = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                int i = Array.IndexOf(parts, "src");
                if (i >= 0 && i + 1 < parts.Length) return parts[i + 1];
            }
            return null;
        }

        /// <summary>同一台手机在 USB 与 ip:5555 下返回同一个值：ro.serialno，取不到时用 android_id。</summary>
        public static string GetDeviceIdentity(string serial)
        {
            var v = Shell(serial, 4000, "getprop", "ro.serialno");
            if (string.IsNullOrEmpty(v) || v == "unknown")
                v = Shell(serial, 4000, "settings", "get", "secure", "android_id");
            return string.IsNullOrEmpty(v) || v == "null" ? null : v;
        }

        /// <summary><c>adb connect host:port</c>；"connected to" 或 "already connected to" 为成功。</summary>
        public static bool TryConnectTcp(string host, int port, int timeoutMs = 5000)
        {
            if (string.IsNullOrEmpty(host)) return false;
            // The exit code is ignored and success is judged from the printed text alone, so a
            // timeout counts as failure unless the message arrived first.
            Run(timeoutMs, out var output, "connect", host + ":" + port);
            return output.IndexOf("connected to", StringComparison.OrdinalIgnoreCase) >= 0
                && output.IndexOf("failed", StringComparison.OrdinalIgnoreCase) < 0
                && output.IndexOf("cannot", StringComparison.OrdinalIgnoreCase) < 0;
        }

        /// <summary><c>adb -s serial tcpip port</c>：让手机在该端口上开启 Wi-Fi adb。</summary>
        public static bool TryStartTcpip(string serial, int port, int timeoutMs)
        {
            if (string.IsNullOrEmpty(serial)) return false;
            Run(timeoutMs, out var output, "-s", serial, "tcpip", port.ToString());
            return output.IndexOf("restarting in TCP mode", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>USB 切到 Wi-Fi 时同一台手机换了序列号：把输入法状态带到新序列号下。</summary>
        public static void CopyImeState(string fromSerial, string toSerial)
        {
            if (string.IsNullOrEmpty(fromSerial) || string.IsNullOrEmpty(toSerial)) return;
            lock (_imeStates)
            {
                // Copies the values into a new object instead of sharing the instance, so later
                // changes under one serial do not affect the other. Nothing happens if the old
                // serial has no entry yet.
                if (_imeStates.TryGetValue(fromSerial, out var st))
                    _imeStates[toSerial] = new ImeState { Checked = st.Checked, AdbKeyboardAvailable = st.AdbKeyboardAvailable, AdbKeyboardSelected = st.AdbKeyboardSelected };
            }
        }

        /// <summary>
        /// 输入已提交的文字。ASCII 走 INJECT_TEXT；其余文字在装有 ADBKeyBoard 的手机上经它的广播输入
        /// （INJECT_TEXT 注入不了的字符），否则同样走 INJECT_TEXT。adb 调用在后台线程进行。
        /// </summary>
        public static void SendCommittedText(ControlDevice device, string text)
        {
            if (device == null || string.IsNullOrEmpty(text)) return;
            // Pure ASCII text goes straight through the control channel on the calling thread.
            if (text.All(c => c < 128))
            {
                device.SendText(text);
                return;
            }

            var serial = device.Serial;
            Task.Run(() =>
            {
                ImeState st;
                // The table lock is held only for the lookup or insert. The slower adb calls run
                // under the per-device lock below, so devices do not block each other, while texts
                // for one device never interleave their adb calls.
                lock (_imeStates)
                {
                    if (!_imeStates.TryGetValue(serial, out st))
                        _imeStates[serial] = st = new ImeState();
                }
                lock (st)
                {
                    // The list of installed input methods is queried once per serial. A failed
                    // query counts as not available and is not retried for that serial.
                    if (!st.Checked)
                    {
                        var imes = Shell(serial, 4000, "ime", "list", "-s") ?? "";
                        st.AdbKeyboardAvailable = imes.IndexOf(AdbKeyboardIme, StringComparison.Ordinal) >= 0;
                        st.Checked = true;
                    }
                    if (!st.AdbKeyboardAvailable)
                    {
                        device.SendText(text);
                        return;
                    }
                    if (!st.AdbKeyboardSelected)
                    {
                        Shell(serial, 4000, "ime", "enable", AdbKeyboardIme);
                        // Selected is recorded only when ime set succeeds, so a failed switch is
                        // tried again on the next text.
                        st.AdbKeyboardSelected = Shell(serial, 4000, "ime", "set", AdbKeyboardIme) != null;
                    }
                    // Base64 of the UTF-8 bytes keeps non-ASCII text intact through the shell
                    // command line; 中 becomes 5Lit.
                    var b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
                    Shell(serial, 4000, "am", "broadcast", "-a", "ADB_INPUT_B64", "--es", "msg", b64);
                }
            });
        }
    }
}
