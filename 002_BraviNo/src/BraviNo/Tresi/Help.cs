/*
 * Opens a help URL through Process.Start on a worker thread, so the caller does not wait for it.
 */
using System.Diagnostics;
using System.Threading.Tasks;

namespace BraviNo.Tresi
{
    public static class Help
    {
        public static void openOnlineHelp(string url)
        {
            Task.Run<Process>(() => Process.Start(url));
        }
    }
}
