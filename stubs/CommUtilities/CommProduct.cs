// Stand-in for the maker's SDK Zenvitor.CommUtilities (not available): product home page and the
// per-machine id used in usage statistics.
using System;
using System.Security.Cryptography;
using System.Text;
using Zenvitor.CommUtilities.Native;

namespace Zenvitor.CommUtilities
{
    public static class CommProduct
    {
        /// <summary>The product site from the one setting (see CommProductInfo); one page for every language.</summary>
        public static string GetHomePage(string language)
        {
            return CommProductInfo.GetBaseUrl();
        }
    }

    public static class Utils
    {
        /// <summary>A stable per-machine id, derived from the machine name.</summary>
        public static string GetOSGUID()
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).ToString();
            }
        }
    }
}
