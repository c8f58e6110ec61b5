/*
 * Runs netsh for 'http' commands with no window and echoes its output and errors to the console.
 */
using System;
using System.Diagnostics;

namespace BraviNo.CS.BraviNoHost.ExecAsAdmin.Actions
{
    internal class NetShActions : IAdminActions
    {
        public string Name { get; set; }
        public string CmdLineArgs { get; set; }

        public NetShActions(string args)
        {
            CmdLineArgs = args;
            Name = "NetShAction";
        }

        public void Execute()
        {
            // Expects text such as 'netsh http add ...'. Any second word other than 'http' does
            // nothing, and fewer than two words throws IndexOutOfRangeException.
            var parts = CmdLineArgs.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (parts[1].Trim() == "http")
            {
                var procStart = new ProcessStartInfo("netsh");
                procStart.Arguments = CmdLineArgs.Replace("netsh", "");
                procStart.CreateNoWindow = true;
                procStart.UseShellExecute = false;
                procStart.RedirectStandardError = true;
                procStart.RedirectStandardOutput = true;
                procStart.WindowStyle = ProcessWindowStyle.Hidden;
                Process proc = Process.Start(procStart);
                // Standard output is read through events while standard error is read to its end
                // synchronously, so neither pipe can fill and block the child; output lines appear
                // as they arrive, errors only after the process exits.
                proc.OutputDataReceived += (sender, e) => 
                {
                    Console.WriteLine(e.Data);
                };
                proc.BeginOutputReadLine();
                var errors = proc.StandardError.ReadToEnd();
                proc.WaitForExit();
                Console.WriteLine(errors);
            }
        }
    }
}
