using System;

namespace Zenvitor.ZalveTec.Models
{
    /// <summary>
    /// A recently mirrored window, kept in mirrored.dat (BinaryFormatter), so the type name must
    /// stay stable.
    /// </summary>
    [Serializable]
    public class ParentWindowInfo
    {
    }
}
