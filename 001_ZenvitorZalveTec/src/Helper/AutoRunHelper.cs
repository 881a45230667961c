using System;
using System.Windows.Forms;
using log4net;
using Microsoft.Win32;

namespace Zenvitor.ZalveTec.Helper
{
    /// <summary>
    /// Starting the program at logon through the current user's Run key.
    /// </summary>
    public static class AutoRunHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AutoRunHelper));

        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ValueName = "ZalveTec";

        /// <summary>
        /// The Run key holds the program's entry.
        /// </summary>
        public static bool IsExistKey()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RunKey))
                {
                    return key != null && key.GetValue(ValueName) != null;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds (enable) or removes the program's entry in the Run key.
        /// </summary>
        public static void SelfRunning(bool enable)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    if (enable)
                    {
                        key.SetValue(ValueName, "\"" + Application.ExecutablePath + "\"");
                    }
                    else if (key.GetValue(ValueName) != null)
                    {
                        key.DeleteValue(ValueName);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
        }
    }
}
