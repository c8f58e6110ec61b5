/*
 * Counts running processes named Tresi once, when the class is first touched, and keeps that
 * number.
 */
using System.Diagnostics;

namespace Bootstrap
{
    internal static class ProcessProbe
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly int RunningCount;

        static ProcessProbe()
        {
            RunningCount = Process.GetProcessesByName("Tresi").Length;
        }
    }
}
