/*
 * Checks two parts of the casting code without any UI. The first test confirms that device-history
 * lists come back unchanged after a BinaryFormatter save and load. The second test confirms that
 * ConnectMgr.DisConnectedAllVNC removes only the VNC senders from the static connectInfos list,
 * which every caller shares, so that test clears the list both before and after it runs.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;
using Zenvitor.ZalveTec;
using Zenvitor.ZalveTec.AppClasses;
using Zenvitor.ZalveTec.Models;

namespace ZalveTec.Tests
{
    public class CastingTests
    {
        // WXCastServiceMgr cannot load under Mono (its static lists hold WPF image types), so its
        // rule is followed here as written: SaveSerializableFile writes the whole collection with
        // BinaryFormatter, GetDeviceHistoryInfo casts it back.
        private static ObservableCollection<T> RoundTrip<T>(ObservableCollection<T> collection)
        {
            // A new GUID on each call means a leftover file is never reused, and the finally block
            // deletes the file even when writing or reading throws.
            string path = Path.Combine(Path.GetTempPath(), "zalvetec-" + System.Guid.NewGuid().ToString("N") + ".dat");
            try
            {
                using (Stream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    new BinaryFormatter().Serialize(fs, collection);
                }
                using (Stream s = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // This cast matches the app's load path, so a file that holds a different
                    // element type throws InvalidCastException here instead of giving an empty
                    // list.
                    return (ObservableCollection<T>)new BinaryFormatter().Deserialize(s);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DeviceHistoryAndMirroredListRoundTrip()
        {
            // history.dat (SaveDeviceHistory: ConnectedDeviceInfos) and mirrored.dat (read at start).
            var back = RoundTrip(new ObservableCollection<DeviceInfo>
            {
                new DeviceInfo { Name = "Phone", IP = "192.168.1.20", MirrorCode = "AB12CD", Port = 7000, Type = (int)ClientType.ANDROID, ID = 3, Features = 1, IsConnected = true, ConnectedId = 9, IsPushOut = true }
            });

            DeviceInfo d = Assert.Single(back);
            // The 3 expected in the Type slot holds only while (int)ClientType.ANDROID is 3; ID is
            // also 3, which is why the value appears twice.
            Assert.Equal(("Phone", "192.168.1.20", "AB12CD", 7000, 3, 3, 1, 9), (d.Name, d.IP, d.MirrorCode, d.Port, d.Type, d.ID, d.Features, d.ConnectedId));
            Assert.True(d.IsConnected && d.IsPushOut);

            // ParentWindowInfo is checked only for surviving the round trip: a default instance
            // must serialize and come back as one element.
            Assert.Single(RoundTrip(new ObservableCollection<ParentWindowInfo> { new ParentWindowInfo() }));
        }

        [Fact]
        public void DisconnectAllVncRemovesEverySenderAndKeepsTheWindowMirror()
        {
            ConnectMgr.connectInfos.Clear();
            foreach (var (id, type) in new[] { (1, ConnectType.SenderFormVNC), (2, ConnectType.SenderFormWXCast), (3, ConnectType.SenderFormVNC) })
                ConnectMgr.connectInfos.Add(new ConnectInfo { ConnectID = id, ConnectName = "Phone", ConnectType = type });

            ConnectMgr.DisConnectedAllVNC();

            // Only ID 2, the WXCast sender, may remain, and IsContainWindowMirror must then still
            // find it.
            Assert.Equal(new[] { 2 }, ConnectMgr.connectInfos.Select(c => c.ConnectID));
            Assert.True(ConnectMgr.IsContainWindowMirror());
            ConnectMgr.connectInfos.Clear();
        }
    }
}
