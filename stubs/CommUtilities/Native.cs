// Stand-in for the maker's SDK Zenvitor.CommUtilities (not available): product info, region, update
// check, feedback and usage statistics. No newer version is ever found; feedback and statistics are
// written to a local folder (see StandInStore) instead of being uploaded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Zenvitor.CommUtilities.Native
{
    /// <summary>App descriptor handed to the SDK services; the stand-ins read nothing from it.</summary>
    public class CommAppNativeInfo
    {
    }

    public class CommProductInfo
    {
        /// <summary>Product site: the ZALVETEC_PRODUCT_URL environment variable, else a neutral default.</summary>
        public string ProductUrl => GetBaseUrl();

        public string FAQUrl => ProductUrl + "/faq/";

        public string ForumUrl => ProductUrl + "/forum/";

        public string SupportUrl => ProductUrl + "/support/";

        public string StoreUrl => ProductUrl + "/store/";

        internal static string GetBaseUrl()
        {
            var url = Environment.GetEnvironmentVariable("ZALVETEC_PRODUCT_URL");
            return (string.IsNullOrEmpty(url) ? "https://example.com/zalvetec" : url).TrimEnd('/');
        }
    }

    public static class CommNative
    {
        public static CommProductInfo CommProductInfo { get; } = new CommProductInfo();
    }

    public static class Config
    {
        /// <summary>Mainland China, from the current Windows region.</summary>
        public static bool IsChineseRegion => RegionInfo.CurrentRegion.TwoLetterISORegionName == "CN";
    }

    public static class Updater
    {
        /// <summary>Called with true when a newer version exists; the stand-in never finds one.</summary>
        public static Action<bool> UpdateCheckCompleted;

        public static void Check()
        {
            UpdateCheckCompleted?.Invoke(false);
        }

        public static void CheckSilent()
        {
            UpdateCheckCompleted?.Invoke(false);
        }
    }

    public static class Feedback
    {
        private static readonly List<string> logFiles = new List<string>();

        public static void AddLogFile(string path, bool delete)
        {
            lock (logFiles)
            {
                logFiles.Add(path);
            }
        }

        /// <summary>
        /// Copies the queued logs into a new folder under <local app data>\ZalveTec\feedback, on a
        /// worker thread; never touches the UI thread.
        /// </summary>
        public static Task SubmitFeedback(bool showUi = true)
        {
            string[] files;
            lock (logFiles)
            {
                files = logFiles.ToArray();
                logFiles.Clear();
            }

            return Task.Run(() =>
            {
                var dir = Path.Combine(StandInStore.GetFolder("feedback"), DateTime.Now.ToString("yyyyMMdd-HHmmss-fff"));
                Directory.CreateDirectory(dir);
                foreach (var f in files)
                {
                    try
                    {
                        File.Copy(f, Path.Combine(dir, Path.GetFileName(f)), true);
                    }
                    catch (Exception)
                    {
                    }
                }
                File.WriteAllLines(Path.Combine(dir, "files.txt"), files);
            });
        }
    }

    public static class SubmitUserBehaviorService
    {
        private static readonly object sync = new object();

        /// <summary>Appends the payload, one line each, to <local app data>\ZalveTec\stats\behavior.log.</summary>
        public static void SubmitUserBehaviorData(string json, string arg1, string arg2)
        {
            try
            {
                lock (sync)
                {
                    File.AppendAllText(Path.Combine(StandInStore.GetFolder("stats"), "behavior.log"), json + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
