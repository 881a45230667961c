using System;
using System.IO;
using System.Windows.Forms;

namespace Zenvitor.ZalveTec.Helper
{
    /// <summary>
    /// Folders for screenshots and recordings.
    /// </summary>
    public static class FileDirectoryHelper
    {
        public static string DefaultOutputPicDirectory
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "ZalveTec"); }
        }

        public static string DefaultOutputVideoDirectory
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "ZalveTec"); }
        }

        /// <summary>
        /// Lets the user pick a folder; "" when the dialog is cancelled.
        /// </summary>
        public static string ChangeDownloadPath()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    return dialog.SelectedPath;
                }
            }
            return "";
        }
    }
}
