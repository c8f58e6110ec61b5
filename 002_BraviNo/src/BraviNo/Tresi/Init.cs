/*
 * Runs startup housekeeping only when exactly one process named Tresi is counted: it sets up
 * application data, deletes leftover backup and error-log files, then compresses the header
 * database while ignoring any failure.
 */
using System;
using System.IO;
using BraviNo.Tresi.DataAccess;

namespace BraviNo.Tresi
{
    public static partial class Init
    {
        /// <summary>
        /// Returns the number captured once by ProcessProbe's static constructor, so it stays the
        /// same if processes start or stop later.
        /// </summary>
        public static int count
        {
            get
            {
                return Bootstrap.ProcessProbe.RunningCount;
            }
        }

        internal static void compressMainDB()
        {
            try
            {
                var dao = new HttpHeadersDAO();
                dao.CompressDB();
            }
            catch (Exception ex)
            {
                // Do nothing
            }
        }

        internal static void cleanupTempFiles()
        {
            string fpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tresi");
            // Backups are searched beside the executable and error logs in the shared data folder;
            // each file is deleted in its own call, so one failure does not stop the rest.
            string[] files = Directory.GetFiles(Utils.exePath, "*.bak");
            for (int i = 0; i < files.Length; i++)
            {
                TryDeleteBackup(files[i]);
            }

            files = Directory.GetFiles(fpath, "*errors.txt");
            for (int j = 0; j < files.Length; j++)
            {
                TryDeleteErrorLog(files[j]);
            }
        }

        internal static void TryDeleteBackup(string f)
        {
            try
            {
                // Errors such as a locked or read-only file are ignored, and the file stays in
                // place.
                System.IO.File.Delete(f);
            }
            catch (Exception ex)
            {
                // Do nothing
            }
        }

        internal static void TryDeleteErrorLog(string f)
        {
            try
            {
                System.IO.File.Delete(f);
            }
            catch (Exception ex)
            {
                // Do nothing
            }
        }

        public static void exec()
        {
            // Any other count, zero or several, skips all of the housekeeping.
            if (count == 1)
            {
                setupAppData();
                cleanupTempFiles();

                try
                {
                    // Compression errors are swallowed so startup goes on; compressMainDB wraps
                    // the same two calls.
                    var dao = new HttpHeadersDAO();
                    dao.CompressDB();
                }
                catch (Exception ex)
                {
                    // Do nothing
                }
            }
        }
    }
}
