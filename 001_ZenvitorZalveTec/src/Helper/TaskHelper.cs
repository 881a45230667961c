/*
 * Starts a helper executable in the Task folder under the application base directory, passes "run"
 * or "stop" as its only argument, and blocks until it exits. Start failures are written to the
 * console rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Zenvitor.ZalveTec.Helper
{
    public static class TaskHelper
    {
        /// <summary>
        /// Resolved once, when the type is first used.
        /// </summary>
        static string executablePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Task\TaskschDemo.exe");

        public static void RunAdminExe(bool run)
        {
            var behavior = string.Empty;
            if (run)
            {
                behavior = "run";
            }
            else
            {
                behavior = "stop";
            }

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = executablePath;
            startInfo.Arguments = behavior;
            startInfo.CreateNoWindow = true;

            try
            {
                using (Process exeProcess = Process.Start(startInfo))
                {
                    // Blocks the calling thread for as long as the helper runs.
                    exeProcess.WaitForExit();  //wait the app to exit 
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
