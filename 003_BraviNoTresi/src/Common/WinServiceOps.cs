using System.ServiceProcess;

namespace BraviNo.FS.BraviNoHost.Common
{
    /// <summary>
    /// Starts and stops a Windows service through the service control manager; the callers check
    /// the outcome and try again.
    /// </summary>
    public static class WinServiceOps
    {
        public static ServiceController getServiceController(string serviceName)
        {
            return new ServiceController(serviceName);
        }

        public static void stopService(string serviceName)
        {
            var ctr = getServiceController(serviceName);
            if (ctr.Status != ServiceControllerStatus.Stopped && ctr.Status != ServiceControllerStatus.StopPending)
                ctr.Stop();
        }

        public static void startService(string serviceName)
        {
            var ctr = getServiceController(serviceName);
            if (ctr.Status == ServiceControllerStatus.Stopped)
                ctr.Start();
        }
    }
}
