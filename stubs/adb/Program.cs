// Stand-in for Usb\adb.exe (the Android Debug Bridge) with one Android device behind it. The device
// runs the device-side scrcpy server when "shell ... app_process ... com.genymobile.scrcpy.Server" is
// asked for. Used by the USB / group-control tests only; it is no part of the product.
//
// State lives in the folder named by ZALVETEC_ADB_STUB_DIR (default: <temp>/zalvetec-adb-stub):
//   calls.log    one line per adb invocation
//   tunnel_<socket name>.txt   "reverse <port>" or "forward <port>"
//   connected.txt   "host:port" rows added by "adb connect"
//   control.bin  every byte the client sends on the control socket
//   close        created by a test: the running server closes its sockets and exits
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AdbStub
{
    internal static class Program
    {
        private const string UsbSerial = "ZT0001SER";
        private const string Model = "Pixel_7";
        private const string DeviceName = "Test Phone";
        private const string DeviceIp = "192.168.1.23";
        private const int ScreenWidth = 1080;
        private const int ScreenHeight = 2400;

        private static string StateDir
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("ZALVETEC_ADB_STUB_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "zalvetec-adb-stub");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        private static int Main(string[] args)
        {
            File.AppendAllText(Path.Combine(StateDir, "calls.log"), string.Join(" ", args) + Environment.NewLine);
            var a = new List<string>(args);
            string serial = null;
            if (a.Count >= 2 && a[0] == "-s")
            {
                serial = a[1];
                a.RemoveRange(0, 2);
            }
            if (a.Count == 0) return Fail("adb: no command");
            // Without -s the command always goes ahead, even with a network device listed in
            // connected.txt, whereas real adb refuses device commands such as shell when more than
            // one device is attached.
            if (serial != null && serial != UsbSerial && !ConnectedSerials().Contains(serial))
                return Fail("adb: device '" + serial + "' not found");

            switch (a[0])
            {
                case "devices":
                    Console.WriteLine("List of devices attached");
                    Console.WriteLine(UsbSerial + "              device usb:1-1 product:panther model:" + Model + " device:panther transport_id:1");
                    foreach (var s in ConnectedSerials())
                        Console.WriteLine(s + "     device product:panther model:" + Model + " device:panther transport_id:2");
                    return 0;
                case "push":
                    // push only checks that the local file exists and copies nothing to a device,
                    // unlike real adb.
                    if (a.Count < 3 || !File.Exists(a[1])) return Fail("adb: error: cannot stat '" + (a.Count > 1 ? a[1] : "") + "'");
                    Console.WriteLine(a[1] + ": 1 file pushed, 0 skipped.");
                    return 0;
                case "reverse":
                case "forward":
                    // --remove succeeds without deleting the tunnel file, while real adb removes
                    // the tunnel.
                    if (a.Count >= 2 && a[1] == "--remove") return 0;
                    if (a.Count < 3) return Fail("adb: usage");
                    // reverse <device socket> tcp:<port>; forward tcp:<port> <device socket>
                    var socketName = a[0] == "reverse" ? a[1] : a[2];
                    var tcp = a[0] == "reverse" ? a[2] : a[1];
                    socketName = socketName.Substring(socketName.IndexOf(':') + 1);
                    File.WriteAllText(Path.Combine(StateDir, "tunnel_" + socketName + ".txt"), a[0] + " " + tcp.Substring(4));
                    // This echoes the requested port, so tcp:0 prints 0, whereas real adb prints
                    // the port it allocated.
                    if (a[0] == "forward") Console.WriteLine(tcp.Substring(4));
                    return 0;
                case "connect":
                    var target = a.Count > 1 ? a[1] : "";
                    if (!target.StartsWith(DeviceIp + ":")) return Fail("failed to connect to '" + target + "': Connection refused");
                    if (ConnectedSerials().Contains(target))
                    {
                        Console.WriteLine("already connected to " + target);
                        return 0;
                    }
                    File.AppendAllText(Path.Combine(StateDir, "connected.txt"), target + Environment.NewLine);
                    Console.WriteLine("connected to " + target);
                    return 0;
                case "tcpip":
                    // tcpip only prints the message, and connect below accepts the device IP
                    // whether or not tcpip ran, while a real device must first be listening on
                    // that port.
                    Console.WriteLine("restarting in TCP mode port: " + (a.Count > 1 ? a[1] : "5555"));
                    return 0;
                case "shell":
                    return Shell(a.Skip(1).ToList());
                default:
                    // Unknown commands succeed silently here, whereas real adb reports an unknown
                    // command and exits with 1.
                    return 0;
            }
        }

        private static HashSet<string> ConnectedSerials()
        {
            var f = Path.Combine(StateDir, "connected.txt");
            return new HashSet<string>(File.Exists(f) ? File.ReadAllLines(f).Where(l => l.Length > 0) : new string[0]);
        }

        private static int Fail(string text)
        {
            Console.Error.WriteLine(text);
            return 1;
        }

        private static int Shell(List<string> cmd)
        {
            var line = string.Join(" ", cmd);
            switch (line)
            {
                case "settings get global device_name": Console.WriteLine(DeviceName); return 0;
                case "getprop ro.product.marketname": Console.WriteLine(); return 0;
                case "getprop ro.product.model": Console.WriteLine(Model.Replace('_', ' ')); return 0;
                case "getprop ro.serialno": Console.WriteLine(UsbSerial); return 0;
                case "settings get secure android_id": Console.WriteLine("5f2a9c01d3e4b7a8"); return 0;
                case "ip route": Console.WriteLine("192.168.1.0/24 dev wlan0 proto kernel scope link src " + DeviceIp); return 0;
                case "ime list -s": Console.WriteLine("com.android.inputmethod.latin/.LatinIME"); return 0;
            }
            if (line.Contains("app_process") && line.Contains("com.genymobile.scrcpy.Server"))
                return RunServer(cmd);
            return Fail("/system/bin/sh: " + (cmd.Count > 0 ? cmd[0] : "") + ": not found");
        }

        // ---- device-side server: device name, video header and packets, audio, control ----
        private static int RunServer(List<string> cmd)
        {
            var opts = cmd.Where(c => c.Contains("=") && !c.StartsWith("CLASSPATH="))
                          .Select(c => c.Split(new[] { '=' }, 2))
                          .ToDictionary(p => p[0], p => p[1]);
            var tunnelFile = Path.Combine(StateDir, "tunnel_scrcpy_" + opts["scid"] + ".txt");
            if (!File.Exists(tunnelFile)) return Fail("ERROR: no tunnel for scid " + opts["scid"]);
            var tunnel = File.ReadAllText(tunnelFile).Split(' ');
            int port = int.Parse(tunnel[1]);
            bool forward = opts.TryGetValue("tunnel_forward", out var tf) && tf == "true";
            bool audio = !opts.TryGetValue("audio", out var au) || au == "true";
            Console.WriteLine("[server] INFO: Device: [Stub] Stub " + Model + " (Android 14)");

            var sockets = new List<TcpClient>();
            TcpListener listener = null;
            if (forward)
            {
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
            }
            TcpClient Open()
            {
                if (forward) return listener.AcceptTcpClient();
                var c = new TcpClient();
                c.Connect(IPAddress.Loopback, port);
                return c;
            }
            var video = Open();
            sockets.Add(video);
            if (forward) video.GetStream().WriteByte(0);
            TcpClient audioSock = null;
            if (audio)
            {
                audioSock = Open();
                sockets.Add(audioSock);
            }
            var control = Open();
            sockets.Add(control);
            listener?.Stop();

            var closeFile = Path.Combine(StateDir, "close");
            var watcher = new Thread(() =>
            {
                while (!File.Exists(closeFile)) Thread.Sleep(50);
                foreach (var s in sockets) s.Close();
                Environment.Exit(0);
            }) { IsBackground = true };
            watcher.Start();

            int w = ScreenWidth, h = ScreenHeight;
            if (opts.TryGetValue("max_size", out var ms) && int.Parse(ms) > 0 && int.Parse(ms) < h)
            {
                w = w * int.Parse(ms) / h / 8 * 8;
                h = int.Parse(ms);
            }

            var vs = video.GetStream();
            var name = new byte[64];
            var nb = Encoding.UTF8.GetBytes(DeviceName);
            Buffer.BlockCopy(nb, 0, name, 0, nb.Length);
            vs.Write(name, 0, name.Length);
            WriteBE(vs, 0x68323634, 4); // "h264"
            WriteBE(vs, (ulong)w, 4);
            WriteBE(vs, (ulong)h, 4);
            // These packets are fixed whatever the video_codec, max_fps or bit-rate options say;
            // only max_size changes the frame size, unlike the real scrcpy server, which applies
            // those options.
            WritePacket(vs, 1UL << 63, Sps(w, h).Concat(new byte[] { 0, 0, 0, 1, 0x68, 0xCE }).ToArray());
            WritePacket(vs, (1UL << 62) | 1000, new byte[] { 0, 0, 0, 1, 0x65, 0x88, 0x84 });
            WritePacket(vs, 34000, new byte[] { 0, 0, 0, 1, 0x41, 0x9A });
            WritePacket(vs, 67000, new byte[] { 0, 0, 0, 1, 0x41, 0x9B });

            if (audioSock != null)
            {
                var ast = audioSock.GetStream();
                WriteBE(ast, 0x6f707573, 4); // "opus"
                WritePacket(ast, 1UL << 63, Encoding.ASCII.GetBytes("OpusHead"));
                WritePacket(ast, 1000, new byte[] { 0xFC, 0xFF, 0xFE });
            }

            // One device message (CLIPBOARD "hi") the client has to drain.
            var cs = control.GetStream();
            cs.Write(new byte[] { 0, 0, 0, 0, 2, (byte)'h', (byte)'i' }, 0, 7);

            var record = Path.Combine(StateDir, "control.bin");
            var buf = new byte[4096];
            int n;
            try
            {
                // Control bytes are only appended to control.bin, never injected as input the way
                // the real server does.
                while ((n = cs.Read(buf, 0, buf.Length)) > 0)
                {
                    using (var f = new FileStream(record, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                        f.Write(buf, 0, n);
                }
            }
            catch (IOException) { }
            return 0;
        }

        /// <summary>Baseline-profile H.264 SPS (Annex B) for a w×h frame, as an encoder sends in its config packet.</summary>
        private static byte[] Sps(int w, int h)
        {
            var bits = new List<int>();
            void Put(int v, int n) { for (int i = n - 1; i >= 0; i--) bits.Add((v >> i) & 1); }
            void Ue(int v) { int x = v + 1, n = 0; while ((x >> n) > 1) n++; Put(0, n); Put(x, n + 1); }
            int wMbs = (w + 15) / 16, hMbs = (h + 15) / 16;
            Put(66, 8); Put(0xC0, 8); Put(31, 8); // profile, constraint flags, level
            Ue(0); Ue(0); Ue(2); Ue(1); Put(0, 1); // sps id, log2_max_frame_num-4, poc type 2, refs, gaps
            Ue(wMbs - 1); Ue(hMbs - 1); Put(1, 1); Put(1, 1); // size in macroblocks, frame_mbs_only, direct_8x8
            Put(1, 1); Ue(0); Ue((wMbs * 16 - w) / 2); Ue(0); Ue((hMbs * 16 - h) / 2); // cropping
            Put(0, 1); Put(1, 1); // no VUI, stop bit
            while (bits.Count % 8 != 0) bits.Add(0);
            var sps = new List<byte> { 0, 0, 0, 1, 0x67 };
            for (int i = 0; i < bits.Count; i += 8)
            {
                int b = 0;
                for (int j = 0; j < 8; j++) b = (b << 1) | bits[i + j];
                // Emulation prevention: 00 00 followed by a byte <= 3 gets an 03 in between.
                if (sps.Count >= 7 && sps[sps.Count - 1] == 0 && sps[sps.Count - 2] == 0 && b <= 3) sps.Add(3);
                sps.Add((byte)b);
            }
            return sps.ToArray();
        }

        private static void WritePacket(Stream s, ulong ptsFlags, byte[] data)
        {
            WriteBE(s, ptsFlags, 8);
            WriteBE(s, (ulong)data.Length, 4);
            s.Write(data, 0, data.Length);
        }

        private static void WriteBE(Stream s, ulong v, int bytes)
        {
            for (int i = bytes - 1; i >= 0; i--) s.WriteByte((byte)(v >> (8 * i)));
        }
    }
}
