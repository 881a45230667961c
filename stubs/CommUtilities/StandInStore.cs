// Stand-in for the maker's SDK Zenvitor.CommUtilities (not available): not part of the SDK's surface.
// Where the stand-in keeps what it is handed (feedback, usage statistics), so the result can be seen:
// <local app data>\ZalveTec\feedback and \stats.
using System;
using System.IO;

namespace Zenvitor.CommUtilities
{
    internal static class StandInStore
    {
        public static string GetFolder(string name)
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalveTec", name);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
