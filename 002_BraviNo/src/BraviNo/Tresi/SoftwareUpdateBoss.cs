/*
 * Checks for, downloads and installs application updates around one shared UpdateManager.
 * hasUpdate wraps checkUpdate, which prepares updateMgr for download, through the proxy when one
 * is configured, and compares the release version with the running assembly. downloadUpdate then
 * fetches any chain of required releases before the release itself. installUpdate backs up the
 * current files, installs, and restores the backup when anything goes wrong. Every result comes
 * back as a success flag paired with a message for the user.
 */
using System;
using System.Diagnostics;
using System.IO;
using BraviNo.Licensing;
using BraviNo.Tresi.Updater;
using CommonUtils = BraviNo.FS.BraviNoHost.Common.Utils;

namespace BraviNo.Tresi
{
    public static class SoftwareUpdateBoss
    {
        /// <summary>
        /// Shared by checkUpdate, downloadUpdate and installUpdate, so the release it was set up
        /// for during the check is the one that is later downloaded and installed.
        /// </summary>
        internal static UpdateManager updateMgr { get; } = new UpdateManager();

        public static bool useProxy()
        {
            // A proxy counts as configured when proxyUrl parses as an absolute URI. Null, empty or
            // malformed values make the constructor throw, which gives false.
            try
            {
                var proxyUri = new Uri(NetworkProxy.proxyUrl);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static Tuple<bool, string> checkUpdate(IBraviNoLicense lic)
        {
            // Free evaluation licenses never contact the update server.
            if (lic.Mode == LicenseMode.FreeEval)
                return Tuple.Create(false, "You have the latest version for your license type");

            if (lic.OperationMode == ProductOperationMode.FeatureAndSupport)
            {
                updateMgr.CleanupDownloadDir();

                if (useProxy())
                    updateMgr.SetupForDownload(true, NetworkProxy.proxyUrl, NetworkProxy.proxyUser, NetworkProxy.proxyPass, NetworkProxy.proxyDomain);
                else
                    updateMgr.SetupForDownload(false, "", "", "", "");

                // Returns true only when the release version is above the running assembly version,
                // compared as version numbers, so "10.0" is above "9.0".
                if (new Version(updateMgr.NewRelease.CurrentReleaseVersion).CompareTo(new Version(CommonUtils.currentAssemblyVersion)) == 1)
                    return Tuple.Create(true, "Version " + updateMgr.NewRelease.CurrentReleaseVersion + " is available for download");

                // Reached only when the release is not newer. The local release XML is removed
                // before the code tells an equal version from an older one.
                updateMgr.DeleteLocalReleaseXml();

                if (new Version(updateMgr.NewRelease.CurrentReleaseVersion).CompareTo(new Version(CommonUtils.currentAssemblyVersion)) == 0)
                    return Tuple.Create(false, "You have the latest version");

                return Tuple.Create(false, "There are no updates available for download");
            }

            // Any operation mode other than FeatureAndSupport gets the expired-subscription
            // message.
            return Tuple.Create(false, "Your subscription has expired. Please contact sales@vendor.example");
        }

        /// <summary>
        /// Walks the RequiresRelease chain recursively and downloads each release after the one it
        /// requires, so versions not above the current one stop the chain.
        /// </summary>
        internal static void downloadPrevRelease(string versionToDownload, Action<string> log)
        {
            // Example with running version 1.0: a request for 1.2 that requires 1.1, which
            // requires 1.0, recurses to 1.1 and then to 1.0. Version 1.0 is not above 1.0, so the
            // chain stops there; 1.1 is downloaded, then 1.2.
            if (new Version(versionToDownload).CompareTo(new Version(CommonUtils.currentAssemblyVersion)) > 0)
            {
                var newMgr = new UpdateManager(versionToDownload);

                // newMgr reads its own release details, through the proxy when one is set.
                if (useProxy())
                    newMgr.SetupForDownload(true, NetworkProxy.proxyUrl, NetworkProxy.proxyUser, NetworkProxy.proxyPass, NetworkProxy.proxyDomain);
                else
                    newMgr.SetupForDownload(false, "", "", "", "");

                if (string.IsNullOrEmpty(newMgr.NewRelease.RequiresRelease) == false)
                    downloadPrevRelease(newMgr.NewRelease.RequiresRelease, log);
                newMgr.DownloadThisRelease(log);
            }
        }

        public static Tuple<bool, string> hasUpdate(IBraviNoLicense lic)
        {
            try
            {
                return checkUpdate(lic);
            }
            catch (Exception ex)
            {
                // Any failure in checkUpdate, such as a version string that Version cannot parse,
                // becomes a false result with the exception message appended.
                return Tuple.Create(false, "Unable to check for updates at this time. Please try later." + Environment.NewLine + Environment.NewLine + ex.Message);
            }
        }

        public static void downloadUpdate(Action<string> log)
        {
            log.Invoke("Starting download...");
            // Exceptions from downloading are not caught here and pass to the caller.
            if (string.IsNullOrWhiteSpace(updateMgr.NewRelease.RequiresRelease) == false)
                downloadPrevRelease(updateMgr.NewRelease.RequiresRelease, log); //download required version first
            updateMgr.DownloadThisRelease(log); //now download this release
            log.Invoke("All files downloaded.");
        }

        public static Tuple<bool, string> installUpdate(Action<string> log)
        {
            // The count includes this process, so a count above one means another instance is
            // running.
            if (Process.GetProcessesByName(CommonUtils.exeName).Length > 1)
                return Tuple.Create(false, "Unable to install update.  Please close other instances of Tresi.exe");

            var fileName = Path.Combine(CommonUtils.exePath, "Install.log");
            // Removes any earlier log so the fresh log starts empty; each step is appended to it
            // without keeping the file open, so a restore can overwrite it.
            CommonUtils.fileDeleteForced(fileName);
            // The combined delegate calls the file writer first and then the caller's log, for
            // every message from here on.
            log = (Action<string>)(line => File.AppendAllText(fileName, line + Environment.NewLine)) + log;
            var success = false;
            log.Invoke("Creating a backup...");
            updateMgr.BackupCurrentFiles(log);
            // When no backup was made, success stays false and the restore branch below still
            // runs.
            if (updateMgr.IsBackupCreated)
            {
                log.Invoke("Backup created in " + updateMgr.BackUpDir);

                try
                {
                    log.Invoke("Installing...");
                    updateMgr.InstallThisRelease(log);
                    success = true;
                    log.Invoke("Install successful. Tresi upgraded to version " + updateMgr.NewRelease.CurrentReleaseVersion);
                }
                catch (Exception e)
                {
                    success = false;
                    log.Invoke("Error:" + e.ToString());
                }
            }

            if (success == false)
            {
                log.Invoke("Restoring from backup: " + updateMgr.BackUpDir);
                // After a successful restore the downloaded files are deleted. The result is still
                // a failure because nothing new was installed.
                if (updateMgr.RestoreBackupFiles(log))
                {
                    log.Invoke("Backup files successfully restored.");
                    updateMgr.DeleteDownloadedFiles();
                    return Tuple.Create(false, "Backup files restored");
                }

                log.Invoke("Error:Unable to restore from backup. If Tresi no longer runs, Please re-download the binaries from http://www.vendor.example");
                return Tuple.Create(false, "Error:Unable to restore from backup. If Tresi no longer runs, Please re-download the binaries from http://www.vendor.example");
            }

            // Reached only when InstallThisRelease returned without throwing.
            return Tuple.Create(true, "Install ok");
        }
    }
}
