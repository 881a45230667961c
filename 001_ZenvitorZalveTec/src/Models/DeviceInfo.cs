using System;

namespace Zenvitor.ZalveTec.Models
{
    /// <summary>
    /// A device found by the casting engine (from WXDevice). Serializable: the device history is
    /// written with BinaryFormatter.
    /// </summary>
    [Serializable]
    public class DeviceInfo
    {
        public string Name { get; set; }

        public string IP { get; set; }

        public string MirrorCode { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Native device-type code, see <see cref="ClientType"/>.
        /// </summary>
        public int Type { get; set; }

        public int ID { get; set; }

        public int Features { get; set; }

        public bool IsConnected { get; set; }

        public int ConnectedId { get; set; }

        /// <summary>
        /// True while this PC shares its screen to the device (outgoing session).
        /// </summary>
        public bool IsPushOut { get; set; }
    }
}
