/*
 * Runs the ExecAsAdmin executable under mono as a child process and checks its console output. Run
 * puts the test stubs folder first on PATH, so the netsh the program starts is the one found
 * there. It also passes a URL ACL file through NETSH_URLACL_FILE, so calls given the same file see
 * each other's reservations. The second test copies the program with its DLLs into a temporary
 * folder with a changed config, to run it with auto-close on.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BraviNo.Tests
{
    public class ExecAsAdminTests
    {
        static string exeDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Starts ExecAsAdmin as its user does, with stubs/netsh first on PATH, and answers its
        /// "Press enter" prompt.
        /// </summary>
        internal static string Run(string exe, string actionName, string argument, string aclFile)
        {
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" ActionName=" + actionName + " Argument=" + argument)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            // Climbs four folders up from the test binaries to reach the stubs folder at the
            // repository root.
            var stubs = Path.GetFullPath(Path.Combine(exeDir, "..", "..", "..", "..", "stubs"));
            start.EnvironmentVariables["PATH"] = stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            start.EnvironmentVariables["NETSH_URLACL_FILE"] = aclFile;
            using (var proc = Process.Start(start))
            {
                // A newline is written before any output is read, so the prompt is already
                // answered and the program can exit rather than wait for input.
                proc.StandardInput.WriteLine();
                // Standard output is read to its end before standard error, so error text always
                // follows normal output in the returned string.
                var output = proc.StandardOutput.ReadToEnd() + proc.StandardError.ReadToEnd();
                // The process gets 30 seconds to exit, or the test fails.
                Assert.True(proc.WaitForExit(30000));
                return output;
            }
        }

        static string Exe => Path.Combine(exeDir, "ExecAsAdmin.exe");

        [Fact]
        public void NetShActionAddsShowsAndDeletesAUrlReservation()
        {
            var acl = Path.GetTempFileName();
            // All five runs share one ACL file, so the reservation added here is what the later
            // show and delete calls find.
            Assert.Contains("URL reservation successfully added", Run(Exe, "NetShAction", "netsh http add urlacl url=http://+:8080/ user=Everyone", acl));
            var shown = Run(Exe, "NetShAction", "netsh http show urlacl", acl);
            Assert.Contains("Reserved URL            : http://+:8080/", shown);
            Assert.Contains("User: Everyone", shown);
            Assert.Contains("URL reservation successfully deleted", Run(Exe, "NetShAction", "netsh http delete urlacl url=http://+:8080/", acl));
            Assert.DoesNotContain("http://+:8080/", Run(Exe, "NetShAction", "netsh http show urlacl", acl));
            // netsh's errors are printed after its output.
            Assert.Contains("Url reservation delete failed", Run(Exe, "NetShAction", "netsh http delete urlacl url=http://+:8080/", acl));
        }

        [Fact]
        public void UnknownActionPrintsNoActionAndTheAutoCloseSettingDecidesTheEnd()
        {
            var output = Run(Exe, "NoSuchAction", "x", Path.GetTempFileName());
            Assert.Contains("No action to execute", output);
            Assert.Contains("Press enter to close..", output);

            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // The program and its DLLs are copied to a fresh folder because the edited config must
            // sit next to the executable it configures.
            foreach (var file in Directory.GetFiles(exeDir, "*.dll")) File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            File.Copy(Exe, Path.Combine(dir, "ExecAsAdmin.exe"));
            File.WriteAllText(Path.Combine(dir, "ExecAsAdmin.exe.config"),
                File.ReadAllText(Exe + ".config").Replace("\"auto-close\" value=\"false\"", "\"auto-close\" value=\"true\""));
            output = Run(Path.Combine(dir, "ExecAsAdmin.exe"), "NoSuchAction", "x", Path.GetTempFileName());
            // With auto-close on, the program counts down and closes instead of prompting.
            Assert.Contains("This window will automatically close in 3 2 1", output);
            Assert.DoesNotContain("Press enter", output);
        }
    }
}
