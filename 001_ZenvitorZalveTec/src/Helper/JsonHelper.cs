using System;
using System.IO;

namespace Zenvitor.ZalveTec.Helper
{
    public static class JsonHelper
    {
        /// <summary>
        /// File name of the add-on catalogue shipped beside the program.
        /// </summary>
        public const string PlugInfoFileName = "PlugInfo.json";

        /// <summary>
        /// Returns the add-on catalogue JSON (the shape of PlugInJsonInfo) from the file beside the
        /// program. Throws when the file is missing, like a failed download would.
        /// </summary>
        public static string GetJsonInfo()
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PlugInfoFileName));
        }
    }
}
