using Zenvitor.ZalveTec.Models;
using System;
using System.Threading.Tasks;

namespace Zenvitor.ZalveTec.Service
{
    public static class HttpService
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(HttpService));

        /// <summary>
        /// True when the add-on is installed and the catalogue offers a newer version than the
        /// installed one. A missing add-on is installed anyway, so it needs no update; a version
        /// the catalogue lacks or that does not parse means no update.
        /// </summary>
        public static Task<bool> CheckUpdate(PlugInfo p)
        {
            bool result = false;
            if (p != null && p.Plug_Installed && p.Version != null)
            {
                Version latest;
                if (Version.TryParse(p.Plug_version, out latest))
                {
                    result = latest > p.Version;
                }
                else
                {
                    log.WarnFormat("no version for add-on {0}", p.Plug_id);
                }
            }
            return Task.FromResult(result);
        }
    }
}
