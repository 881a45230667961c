using Zenvitor.ZalveTec.Models;
using Zenvitor.ZalveTec.Service; 
using System;
using System.Threading.Tasks;

namespace Zenvitor.ZalveTec.Helper
{
    public static class UpdateHelper
    {
        public static Version GetVersion(string path)
        {
            Version version = new Version("0.0.0.1");
            try
            {
                // A missing FileVersion, or one like "1.2 beta", makes the Version constructor
                // throw, so the default is kept.
                version = new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion);
            }
            catch
            {

            }
            return version;
        }

        public static async Task<bool> CheckUpdateAsync(PlugInfo p)
        {
            return await HttpService.CheckUpdate(p);
        }
    }
}
