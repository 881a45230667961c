/*
 * Queries and starts Windows services by service name through ServiceController. Every method
 * catches exceptions, logs the message and returns false. A false result can therefore mean the
 * service is absent or stopped, access was denied, or some other error occurred.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using log4net;

namespace Zenvitor.ZalveTec
{
    /// <summary>
    /// Windows service checks (Service Control Manager).
    /// </summary>
    public static class ServiceHelper
    {
        private static ILog log = LogManager.GetLogger(typeof(ServiceHelper));

        public static bool HasService(string name)
        {
            try
            {
                // Compares against ServiceName exactly and case-sensitively; the display name is
                // never checked.
                return ServiceController.GetServices().Any(o => o.ServiceName == name);
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                return false;
            }
        }

        public static bool ServiceIsRunning(string name)
        {
            try
            {
                using (var sc = new ServiceController(name))
                {
                    // The status is read once, so any state other than Running, including a
                    // pending start, gives false.
                    return sc.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts the service and waits up to 10 s for it to run. Needs administrator rights.
        /// </summary>
        public static bool StartService(string name, out string error)
        {
            error = string.Empty;
            try
            {
                using (var sc = new ServiceController(name))
                {
                    // A service that is already running returns true without being touched.
                    if (sc.Status != ServiceControllerStatus.Running)
                    {
                        sc.Start();
                        // If the 10-second limit passes, WaitForStatus throws. The catch then
                        // returns false with the message stored in error.
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                log.Error(e.Message);
                return false;
            }
        }
    }
}
