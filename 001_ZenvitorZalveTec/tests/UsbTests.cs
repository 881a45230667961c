/*
 * Tests the USB mirroring path from end to end through the adb program under bin/Usb: first
 * AdbHelper's device queries and the switch to Wi-Fi, then ControlDevice's connect, first frame,
 * input and disconnect. Each test instance creates its own state folder and sets
 * ZALVETEC_ADB_STUB_DIR in this process's environment, and every adb child process inherits it.
 * Because that variable is process-wide, the Collection attribute makes xUnit run these tests one
 * after another rather than in parallel. The tests then read the files adb writes (calls.log,
 * control.bin) to check what went over the wire, and they create the close file to end the device
 * session.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Zenvitor.ZalveTec.GroupControl;

namespace ZalveTec.Tests
{
    /// <summary>
    /// USB mirroring against the adb stand-in (stubs/adb, copied to bin/Usb/adb.exe) and its one
    /// device. The stand-in keeps its state in ZALVETEC_ADB_STUB_DIR.
    /// </summary>
    [Collection("adb stub")]
    public class UsbTests : IDisposable
    {
        private readonly string _stateDir;
        private readonly string _serverFile;

        public UsbTests()
        {
            _stateDir = Path.Combine(Path.GetTempPath(), "zalvetec-usbtests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_stateDir);
            Environment.SetEnvironmentVariable("ZALVETEC_ADB_STUB_DIR", _stateDir);
            _serverFile = Path.Combine(_stateDir, "scrcpy-server-v3.1");
            // The server file only has to exist: adb push checks that the local path is there and
            // reads nothing from it, so two bytes are enough.
            File.WriteAllBytes(_serverFile, new byte[] { 0x50, 0x4B });
        }

        public void Dispose()
        {
            // Errors are swallowed, so a folder that cannot be removed leaves temp files behind
            // instead of failing the run.
            try { Directory.Delete(_stateDir, true); } catch { }
        }

        [Fact]
        public void AdbQueries_ListTheUsbPhone_AndIdentifyItTheSameOverWifi()
        {
            var devices = AdbHelper.GetAdbDevices();
            var usb = Assert.Single(devices);
            Assert.Equal("ZT0001SER", usb.Serial);
            Assert.True(usb.IsUsb);
            Assert.Equal("Pixel_7", usb.Model);

            Assert.Equal("Test Phone", AdbHelper.GetDeviceName(usb.Serial));
            Assert.Equal("192.168.1.23", AdbHelper.GetDeviceIp(usb.Serial));

            Assert.True(AdbHelper.TryStartTcpip(usb.Serial, 5555, 5000));
            // This checks the failure path: adb refuses any address other than the device IP, and
            // the helper must turn that refusal into false.
            Assert.False(AdbHelper.TryConnectTcp("192.168.1.99", 5555, 5000));
            Assert.True(AdbHelper.TryConnectTcp("192.168.1.23", 5555));
            var wifi = AdbHelper.GetAdbDevices().Single(d => !d.IsUsb);
            Assert.Equal("192.168.1.23:5555", wifi.Serial);
            // The USB serial and the ip:port serial must give the same identity, so the two
            // entries can be matched as one phone.
            Assert.Equal(AdbHelper.GetDeviceIdentity(usb.Serial), AdbHelper.GetDeviceIdentity(wifi.Serial));
        }

        [Fact]
        public void ControlDevice_ConnectsToFirstFrame_SendsInputByteExact_AndReportsDeviceCloseOnce()
        {
            // AudioEnabled makes the server open an audio socket as well, so connecting has to
            // take three sockets in order: video, audio, then control.
            using (var dev = new ControlDevice("ZT0001SER") { Settings = new ScrcpySettings { MaxSize = 1200, MaxFps = 0, VideoBitRate = 0, AudioEnabled = true } })
            {
                var firstFrame = new ManualResetEventSlim();
                ushort fw = 0, fh = 0;
                dev.FirstFrameReceived += (w, h) => { fw = w; fh = h; firstFrame.Set(); };
                int disconnects = 0;
                var disconnected = new ManualResetEventSlim();
                dev.Disconnected += d => { Interlocked.Increment(ref disconnects); disconnected.Set(); };

                // Next(500) puts the local port in 28400–28899, so a port still held from an
                // earlier run is unlikely to be picked; LastError becomes the failure message.
                Assert.True(dev.ConnectAsync(_serverFile, 28400 + new Random().Next(500), "3.1").Result, dev.LastError);
                Assert.True(firstFrame.Wait(15000));
                Assert.True(dev.IsConnected);
                Assert.Equal("Test Phone", dev.DeviceName);
                // With max_size=1200 on a 1080×2400 screen, the height is capped at 1200 and the
                // width becomes 1080*1200/2400 = 540, which rounds down to a multiple of 8:
                // 540/8*8 = 536.
                Assert.Equal(1200, dev.FrameHeight);
                Assert.Equal(dev.FrameWidth, fw);
                Assert.Equal(dev.FrameHeight, fh);
                // The server gets the exact version, the non-zero setting and none of the zero ones.
                var serverCall = File.ReadAllLines(Path.Combine(_stateDir, "calls.log")).Single(l => l.Contains("app_process"));
                Assert.Contains("com.genymobile.scrcpy.Server 3.1 ", serverCall);
                Assert.Contains("max_size=1200", serverCall);
                Assert.DoesNotContain("max_fps", serverCall);
                Assert.DoesNotContain("video_bit_rate", serverCall);

                dev.SendTouch(AndroidMotionEventAction.Down, 100, 200, pressure: 1.0f, actionButton: 1, buttons: 1);
                dev.SendScroll(100, 200, 0, -2048, 0);
                dev.SendKeycode(AndroidKeyEventAction.Down, AndroidKeyCode.Back, 0, 0);
                // The expected bytes come from the same ControlMsg serializers and the reported
                // frame size, so this checks that the three messages arrive whole, in order and
                // alone, not that their encoding is right.
                var expected = ControlMsg.SerializeTouch(AndroidMotionEventAction.Down, ControlMsg.POINTER_ID_GENERIC_FINGER, 100, 200,
                        (ushort)dev.FrameWidth, (ushort)dev.FrameHeight, 1.0f, 1, 1)
                    .Concat(ControlMsg.SerializeScroll(100, 200, (ushort)dev.FrameWidth, (ushort)dev.FrameHeight, 0, -2048, 0))
                    .Concat(ControlMsg.SerializeKeycode(AndroidKeyEventAction.Down, AndroidKeyCode.Back, 0, 0))
                    .ToArray();
                var record = Path.Combine(_stateDir, "control.bin");
                // Polls for up to 100 × 100 ms, because the server appends to control.bin only
                // after each read from the socket.
                for (int i = 0; i < 100 && (!File.Exists(record) || new FileInfo(record).Length < expected.Length); i++)
                    Thread.Sleep(100);
                Assert.Equal(expected, File.ReadAllBytes(record));

                // Creating this file makes the server close all its sockets at once; the device
                // must still raise Disconnected exactly once.
                File.WriteAllText(Path.Combine(_stateDir, "close"), "");
                Assert.True(disconnected.Wait(15000));
                // The extra second gives a late second Disconnected time to arrive before the
                // count is checked.
                Thread.Sleep(1000);
                Assert.Equal(1, disconnects);
                Assert.False(dev.IsConnected);
                dev.Dispose();
            }
        }
    }
}
