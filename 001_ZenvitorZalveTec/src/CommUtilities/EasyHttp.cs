using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// Downloads one file over HTTP on a worker thread, reporting progress and completion through
    /// the handlers given; both are called on that worker thread.
    /// </summary>
    public class EasyHttp
    {
        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(int progressPercentage)
            {
                ProgressPercentage = progressPercentage;
            }

            /// <summary>
            /// 0 to 100; reported only when it changes, and only when the server sends a length.
            /// </summary>
            public int ProgressPercentage { get; private set; }
        }

        public class CompletedEventArgs : EventArgs
        {
            public CompletedEventArgs(Exception error)
            {
                Error = error;
            }

            /// <summary>
            /// Null when the file was saved.
            /// </summary>
            public Exception Error { get; private set; }
        }

        private const int BufferSize = 81920;

        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(EasyHttp));

        /// <summary>
        /// Saves the file under saveDir with the name the server gives (Content-Disposition), else
        /// the last part of the URL. It is written to a ".part" file first, so a failed download
        /// leaves nothing under that name. overwrite false fails when the file exists.
        /// </summary>
        public void DownloadFileAsync(string url, EventHandler<ProgressChangedEventArgs> progressChanged, EventHandler<CompletedEventArgs> completed, bool overwrite, string saveDir)
        {
            Task.Run(() =>
            {
                Exception error = null;
                try
                {
                    Download(url, progressChanged, overwrite, saveDir);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("download {0} failed: {1}", url, ex.Message);
                    error = ex;
                }
                completed?.Invoke(this, new CompletedEventArgs(error));
            });
        }

        private void Download(string url, EventHandler<ProgressChangedEventArgs> progressChanged, bool overwrite, string saveDir)
        {
            HttpWebRequest request = WebRequest.CreateHttp(url);
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                string path = Path.Combine(saveDir, GetFileName(response));
                if (File.Exists(path) && !overwrite)
                {
                    throw new IOException("file exists: " + path);
                }

                string part = path + ".part";
                long total = response.ContentLength;
                long received = 0;
                int percent = -1;
                try
                {
                    using (var input = response.GetResponseStream())
                    using (var output = new FileStream(part, FileMode.Create, FileAccess.Write))
                    {
                        byte[] buffer = new byte[BufferSize];
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            received += read;
                            if (total > 0)
                            {
                                int now = (int)(received * 100 / total);
                                if (now != percent)
                                {
                                    percent = now;
                                    progressChanged?.Invoke(this, new ProgressChangedEventArgs(percent));
                                }
                            }
                        }
                    }
                    if (total > 0 && received < total)
                    {
                        throw new IOException(string.Format("download ended at {0} of {1} bytes", received, total));
                    }
                    File.Delete(path);
                    File.Move(part, path);
                }
                catch
                {
                    File.Delete(part);
                    throw;
                }
            }
        }

        private static string GetFileName(HttpWebResponse response)
        {
            string name = null;
            string disposition = response.Headers["Content-Disposition"];
            if (!string.IsNullOrEmpty(disposition))
            {
                try
                {
                    name = new System.Net.Mime.ContentDisposition(disposition).FileName;
                }
                catch (FormatException)
                {
                }
            }
            if (string.IsNullOrEmpty(name))
            {
                name = Uri.UnescapeDataString(response.ResponseUri.AbsolutePath);
            }
            // Only the last part, so a name cannot point outside saveDir.
            name = name.Replace('\\', '/');
            name = name.Substring(name.LastIndexOf('/') + 1);
            if (string.IsNullOrEmpty(name))
            {
                throw new IOException("no file name in " + response.ResponseUri);
            }
            return name;
        }
    }
}
