using System.Collections.Generic;

namespace Zenvitor.ZalveTec.Models
{
    /// <summary>
    /// The add-on catalogue, as JsonHelper.GetJsonInfo returns it.
    /// </summary>
    public class PlugInJsonInfo
    {
        public List<PlugInfo> Products { get; set; }
    }
}
