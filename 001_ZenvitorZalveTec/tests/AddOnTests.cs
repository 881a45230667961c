/*
 * Tests for the add-on catalogue and the HTTP downloader. The catalogue test reads the JSON from
 * JsonHelper the way PlugInfoHelper.InitialData does and checks the product ids, a localized name
 * for every language, the installer name at the end of each download URL, and UpdateHelper's
 * update decision. The EasyHttp tests start an HttpListener on a random local port that serves one
 * fixed file, download through EasyHttp into a temporary directory, and check progress, file
 * contents and errors. xUnit makes a new instance for every test, so each test gets its own
 * listener and directory, and Dispose removes both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;
using Zenvitor.CommUtilities;
using Zenvitor.ZalveTec.Helper;
using Zenvitor.ZalveTec.Models;

namespace ZalveTec.Tests
{
    public class AddOnCatalogueTests
    {
        // The names PlugInfoHelper.GetSettingLanguage can return.
        private static readonly string[] Languages =
            { "English", "ChineseSimplified", "Japanese", "ChineseTraditional", "Spanish", "Portuguese", "French", "German" };

        [Fact]
        public async Task CatalogueReadsAsInitialDataDoes()
        {
            // As PlugInfoHelper.InitialData: deserialize, localize, version, update check.
            PlugInJsonInfo info = JsonConvert.DeserializeObject<PlugInJsonInfo>(JsonHelper.GetJsonInfo());
            // The catalogue must hold exactly these three ids, in this order.
            Assert.Equal(new[] { 476, 422, 535 }, info.Products.Select(p => p.Plug_id));
            foreach (PlugInfo p in info.Products)
            {
                // LocalizeLayout throws when a language has no entry.
                foreach (string lang in Languages)
                {
                    // Find returns null for a missing language, and l?.Name turns that into a
                    // failed assertion naming the id and language.
                    PlugLocalize l = p.Plug_Localize.Find(x => x.Lang.Equals(lang));
                    Assert.False(string.IsNullOrEmpty(l?.Name), p.Plug_id + " " + lang);
                }
                // InstallPlug runs PlugInDir\<execName lower> (535: <installName>), the file the
                // download saves under the URL's last part.
                string installer = p.Plug_id == 535 ? p.Plug_installName : p.Plug_execName.ToLower();
                Assert.EndsWith("/" + installer, p.Plug_downloadUrl);

                // A path in a directory that does not exist, so the product counts as not
                // installed.
                p.Plug_Installed = File.Exists(Path.Combine("no-such-dir", p.Plug_execName));
                p.Version = UpdateHelper.GetVersion(Path.Combine("no-such-dir", p.Plug_execName));
                Assert.Equal(new Version("0.0.0.1"), p.Version);
                // A product that is not installed is never offered an update, even at the lowest
                // version.
                Assert.False(await UpdateHelper.CheckUpdateAsync(p));

                p.Plug_Installed = true;
                Assert.True(await UpdateHelper.CheckUpdateAsync(p));
                p.Version = new Version(p.Plug_version);
                Assert.False(await UpdateHelper.CheckUpdateAsync(p));
            }
        }
    }

    public class EasyHttpTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string prefix;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "zalvetec-easyhttp-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// 300000 bytes whose values repeat 0 to 255, because the cast to byte wraps.
        /// </summary>
        private readonly byte[] body = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray();

        public EasyHttpTests()
        {
            Directory.CreateDirectory(dir);
            // A random port from 20000 to 59999 for each test instance.
            int port = new Random().Next(20000, 60000);
            prefix = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            // The server loop runs on a worker thread so the constructor returns.
            Task.Run(() => Serve());
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    // GetContext throws once Dispose has closed the listener, which ends the loop.
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // Only this path is served; every other path gets a 404 with no body.
                if (ctx.Request.Url.AbsolutePath == "/addons/zalvetecdrawing.exe")
                {
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    ctx.Response.StatusCode = 404;
                }
                ctx.Response.Close();
            }
        }

        private Task<EasyHttp.CompletedEventArgs> Download(string url, List<int> progress)
        {
            var done = new TaskCompletionSource<EasyHttp.CompletedEventArgs>();
            // The completion callback finishes the task, and every progress report is appended to
            // the caller's list.
            new EasyHttp().DownloadFileAsync(url, (s, e) => progress.Add(e.ProgressPercentage), (s, e) => done.SetResult(e), true, dir);
            return done.Task;
        }

        [Fact]
        public async Task DownloadReportsProgressAndSavesFile()
        {
            var progress = new List<int>();
            EasyHttp.CompletedEventArgs result = await Download(prefix + "addons/zalvetecdrawing.exe", progress);

            Assert.Null(result.Error);
            Assert.Equal(body, File.ReadAllBytes(Path.Combine(dir, "zalvetecdrawing.exe")));
            // The last report must be 100 and the reports must never decrease.
            Assert.Equal(100, progress.Last());
            Assert.Equal(progress.OrderBy(x => x), progress);
        }

        [Fact]
        public async Task FailingUrlCompletesWithErrorAndNoFile()
        {
            var progress = new List<int>();
            EasyHttp.CompletedEventArgs result = await Download(prefix + "addons/missing.exe", progress);

            // A 404 completes with a WebException, with no progress reports and no file left in
            // the directory.
            Assert.IsType<WebException>(result.Error);
            Assert.Empty(progress);
            Assert.Empty(Directory.GetFiles(dir));
        }

        public void Dispose()
        {
            // Closing the listener ends Serve; the directory is deleted with its contents.
            listener.Close();
            Directory.Delete(dir, true);
        }
    }
}
