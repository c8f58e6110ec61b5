/*
 * Installs, uninstalls, stops or starts the host's Windows service from text of the form '<verb>
 * <rest>'. Install and uninstall hand the rest to ManagedInstallerClass.InstallHelper as an
 * installutil-style argument. Stop and start treat the rest as a service name and go through
 * Try3Times, which repeats a WinServiceOps call until a status check on the same service passes.
 */
using System;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using BraviNo.FS.BraviNoHost.Common;

namespace BraviNo.CS.BraviNoHost.ExecAsAdmin.Actions
{
    internal class WinServiceAction : IAdminActions
    {
        public string Name { get; set; }
        public string CmdLineArgs { get; set; }

        public WinServiceAction(string args)
        {
            CmdLineArgs = args;
            Name = "WinServiceAction";
        }

        public void Execute()
        {
            // Splits into at most two parts, so the rest may contain spaces. The verb matches
            // case-insensitively, and text with no space leaves parts[1] missing, which throws
            // once a verb matches.
            var parts = CmdLineArgs.Split(" ".ToArray(),2);
            if (parts[0].ToLowerInvariant() == "install")
            {
                Console.WriteLine("Installing BraviNoHost as a window service.");
                ManagedInstallerClass.InstallHelper(new[] {parts[1]});
            }
            if (parts[0].ToLowerInvariant() == "uninstall")
            {
                Console.WriteLine("Uninstalling BraviNoHost window service.");
                // '/u' makes InstallHelper uninstall rather than install.
                ManagedInstallerClass.InstallHelper(new[] { "/u", parts[1] });
            }
            if (parts[0].ToLowerInvariant() == "stop")
            {
                Console.WriteLine("Stopping BraviNoHost window service.");
                // A pending stop counts as success, so a service still shutting down after the
                // wait is reported as stopped; the start check below likewise accepts
                // StartPending.
                Predicate<string> okTest = (svc) =>
                {
                    var ctr = WinServiceOps.getServiceController(svc);
                    return ctr.Status == ServiceControllerStatus.Stopped || ctr.Status == ServiceControllerStatus.StopPending;
                };
                var ok = Try3Times(WinServiceOps.stopService, okTest, parts[1]);
                if (ok)
                    Console.WriteLine(parts[1] + " stopped.");
                else
                    Console.WriteLine(parts[1] + ": failed to stop.");
            }
            if (parts[0].ToLowerInvariant() == "start")
            {
                Console.WriteLine("Starting BraviNoHost window service.");
                Predicate<string> okTest = (svc) =>
                {
                    var ctr = WinServiceOps.getServiceController(svc);
                    return ctr.Status == ServiceControllerStatus.StartPending || ctr.Status == ServiceControllerStatus.Running;
                };
                var ok = Try3Times(WinServiceOps.startService,okTest,parts[1]);
                if (ok)
                    Console.WriteLine(parts[1] + " started.");
                else
                    Console.WriteLine(parts[1] + ": failed to start.");
            }
        }

        /// <summary>
        /// Makes up to three attempts, each calling the action, waiting 3 s and then testing the
        /// status, and stops at the first pass; failure is reported after about 9 s of waiting.
        /// Exceptions from the action are not caught here.
        /// </summary>
        private bool Try3Times(Action<string> svcAction, Predicate<string> oktest, string svcName)
        {
            bool ok = false;
            for (int i = 0; i < 3; i++)
            {
                svcAction(svcName);
                Thread.Sleep(3000);
                ok = oktest(svcName);
                if (ok)
                    break;
            }
            return ok;
        }
    }
}
