/*
 * Lists running local processes whose name is one of the DocumentType entries and that have a
 * non-empty main window title, stores the result in a static list and returns it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Zenvitor.ZalveTec
{
    public static class DesktopHepler
    {
        /// <summary>
        /// Matching uses Enumerable.Contains, which compares case-sensitively, so each casing has
        /// to be listed separately, as with the two notepad entries.
        /// </summary>
        public static string[] DocumentType = new string[] { "notepad", "Notepad", "WINWORD", "EXCEL", "DormemexPDF", "POWERPNT", "AcroRd32", "wps" };
        public const string DocumentNotepad = "notepad";
        public const string DocumentNotepad1 = "Notepad";
        public const string DocumentWINWORD = "WINWORD";
        public const string DocumentEXCEL = "EXCEL";
        public const string DocumentDormemexPDF = "DormemexPDF";
        public const string DocumentPOWERPNT = "POWERPNT";
        public const string DocumentAdobeReader = "AcroRd32";
        public const string DocumentWPS = "wps";
        private static List<Process> listDesktopExe = new List<Process>();

        public static List<Process> GetDesktopExe()
        {
            // "." is the local machine. Process id 0 is excluded, and processes without a window
            // title are dropped. Each call replaces the stored list.
            listDesktopExe = (from o in Process.GetProcesses(".")
                              where DocumentType.Contains(o.ProcessName) && o.Id != 0
                              select o).ToList().Where((Process i) => i.MainWindowTitle.Length >= 1)
                .ToList();
            return listDesktopExe;
        }
    }
}
