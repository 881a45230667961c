/*
 * Describes one mirroring connection. Equality and the hash use ConnectID alone, so two instances
 * with the same ID count as equal in sets and lookups even if their names or types differ.
 */
namespace Zenvitor.ZalveTec.Models
{
    /// <summary>
    /// A received mirroring connection. Compared by ConnectID.
    /// </summary>
    public class ConnectInfo
    {
        public int ConnectID { get; set; }

        public string ConnectName { get; set; }

        public ConnectType ConnectType { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ConnectInfo;
            return other != null && ConnectID == other.ConnectID;
        }

        public override int GetHashCode()
        {
            return ConnectID;
        }
    }
}
