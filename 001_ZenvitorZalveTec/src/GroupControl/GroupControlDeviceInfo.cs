/*
 * Holds one row of the group-control device list. The plain auto-properties carry the facts about
 * the device. The four Set-backed properties raise change notifications for bindings. ActiveSerial
 * and CanEnableWifiTcpip are recomputed on every read from UsbSerial, Ip, IsUsbOnline and
 * TcpipReady. Because those auto-properties raise no notification, a binding to a computed value
 * is not refreshed when its inputs change.
 */
using GalaSoft.MvvmLight;

namespace Zenvitor.ZalveTec.GroupControl
{
    /// <summary>
    /// 群控设备列表中的一行：USB 序列号（仅网络连接的行存 "ip:port"）、型号、IP 与显示状态。
    /// </summary>
    public class GroupControlDeviceInfo : ObservableObject
    {
        public string UsbSerial { get; set; }
        public string Model { get; set; }
        public string Ip { get; set; }
        public bool IsUsbOnline { get; set; }
        /// <summary>手机已开启 Wi-Fi adb（5555 端口）。</summary>
        public bool TcpipReady { get; set; }
        public string DeviceName { get; set; }
        /// <summary>同一台手机在 USB 与 Wi-Fi 下相同的标识，用于去重。</summary>
        public string DeviceIdentity { get; set; }

        /// <summary>
        /// 连接时使用的序列号：USB 在线或仅网络的行用 UsbSerial；USB 离线但已开 Wi-Fi adb 时用 ip:5555。
        /// </summary>
        public string ActiveSerial
        {
            get
            {
                if (IsUsbOnline) return UsbSerial;
                if (!string.IsNullOrEmpty(UsbSerial) && UsbSerial.IndexOf(':') >= 0) return UsbSerial;
                if (TcpipReady && !string.IsNullOrEmpty(Ip)) return Ip + ":5555";
                // In the fallback case this may be null, or a USB serial that is currently
                // offline.
                return UsbSerial;
            }
        }

        /// <summary>仅 USB 在线的行可以开启 Wi-Fi adb。</summary>
        public bool CanEnableWifiTcpip => IsUsbOnline && !string.IsNullOrEmpty(UsbSerial) && UsbSerial.IndexOf(':') < 0;

        private bool isMasterUi;
        public bool IsMasterUi
        {
            get { return isMasterUi; }
            // Set raises PropertyChanged only when the value actually differs.
            set { Set(ref isMasterUi, value); }
        }

        private bool isConnected;
        public bool IsConnected
        {
            get { return isConnected; }
            set { Set(ref isConnected, value); }
        }

        private string resolvedLabel;
        public string ResolvedLabel
        {
            get { return resolvedLabel; }
            set { Set(ref resolvedLabel, value); }
        }

        private bool isTcpipBusy;
        public bool IsTcpipBusy
        {
            get { return isTcpipBusy; }
            set { Set(ref isTcpipBusy, value); }
        }
    }
}
