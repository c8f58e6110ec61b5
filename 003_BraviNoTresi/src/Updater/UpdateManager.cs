/*
 * Downloads, verifies, backs up and installs application updates published under a base URL.
 * SetupForDownload creates the WebClient, fetches the Release XML and derives every server and
 * local path from its ReleaseLocation. DownloadThisRelease then fetches the manifest and each
 * listed file, with hash checks. BackupCurrentFiles copies the executable folder aside, and
 * InstallThisRelease copies the new files over it, installing any required older release first.
 * RestoreBackupFiles copies the backup back. The path fields are shared state set by the
 * constructors, by SetupForDownload and by the NewRelease getter, so SetupForDownload must run
 * before any download or GetReleaseNotes.
 */
namespace BraviNo.Tresi.Updater {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Cache;
    using System.Threading;
    using System.Xml;
    using BraviNo.FS.BraviNoHost.Common;

    public class UpdateManager {

        /// <summary>
        /// The parameterless constructor runs first and creates the updates folder; this body then
        /// switches to a versioned file. For example, "2.5" gives Release.2.5.xml at the base URL,
        /// the same name in the updates folder, and a local release folder "v2.5". The NewRelease
        /// getter later replaces that folder with the XML's ReleaseLocation.
        /// </summary>
        public UpdateManager(string versionToProcess) : this() {
            this._versionToProcess = versionToProcess;
            this._releaseXmlFileName = string.Format("Release.{0}.xml", versionToProcess);
            this._releaseXmlUrl = this._updatesUrlBasePath + this._releaseXmlFileName;
            this._localReleaseXml = Path.Combine(this._updatesLocalFolder, this._releaseXmlFileName);
            this._newReleaseLocalFolder = Path.Combine(this._updatesLocalFolder, "v" + versionToProcess);
            this._localReleaseManifestXml = Path.Combine(this._newReleaseLocalFolder, "ReleaseManifest.xml");
        }

        /// <summary>
        /// Field initializers have already run, so these paths use the default name Release.xml and
        /// the configured base URL.
        /// </summary>
        public UpdateManager() {
            this._releaseXmlUrl = this._updatesUrlBasePath + this._releaseXmlFileName;
            this._localReleaseXml = Path.Combine(this._updatesLocalFolder, this._releaseXmlFileName);
            if (!Directory.Exists(this._updatesLocalFolder)) {
                Utils.createDir(this._updatesLocalFolder);
            }
        }

        /// <summary>
        /// Set only by BackupCurrentFiles; InstallFiles throws rather than overwrite anything while
        /// it is false.
        /// </summary>
        private bool _backupCreated;
        private string _backupBaseLocalFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Tresi/Backup");
        private string _backUpDir = "";
        private string _currentAssemblyVersion = Utils.currentAssemblyVersion;
        /// <summary>
        /// Created by SetupWebClient; DownloadWithWebClient and GetReleaseNotes both use it.
        /// </summary>
        private WebClient _client;
        private string _localReleaseManifestXml = "";
        private string _localReleaseXml = "";
        private Release _newRelease;
        private string _newReleaseLocalFolder = "";
        private ReleaseManifest _newReleaseManifest;
        private string _newReleaseServerFolder = "";
        private string _newReleaseServerManifestXml = "";
        private string _releaseNotesUrl = "";
        private string _releaseXmlFileName = "Release.xml";
        private string _releaseXmlUrl = "";
        private string _updatesLocalFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Tresi/Updates");
        /// <summary>
        /// The appSettings key "updatesUrl" replaces the default. File names and folders are
        /// appended to it by plain concatenation, so it needs a trailing slash.
        /// </summary>
        private string _updatesUrlBasePath = System.Configuration.ConfigurationManager.AppSettings["updatesUrl"] ?? "http://updates.example/Data/Sites/1/Tresi/Updates/";
        private string _versionToProcess = "";

        public string BackUpDir {
            get {
                return this._backUpDir;
            }
        }

        public bool IsBackupCreated {
            get {
                return this._backupCreated;
            }
        }

        /// <summary>
        /// Loads and caches the local Release XML on first access. FileInfo.Length throws when the
        /// file is missing, and an empty file leaves the result null. Loading also overwrites
        /// _versionToProcess and the local release folder and manifest paths with values from the
        /// XML.
        /// </summary>
        public Release NewRelease {
            get {
                if (this._newRelease == null) {
                    var xml = new XmlDocument();
                    var fi = new FileInfo(this._localReleaseXml);
                    if (fi.Length > 0) {
                        xml.Load(this._localReleaseXml);
                        this._newRelease = Utils.deserialize<Release>(xml.OuterXml);
                        this._versionToProcess = this._newRelease.CurrentReleaseVersion;
                        // Re-derived from ReleaseLocation so they match the folder that
                        // SetupForDownload and DownloadThisRelease used.
                        this._newReleaseLocalFolder = Path.Combine(this._updatesLocalFolder, this._newRelease.ReleaseLocation);
                        this._localReleaseManifestXml = Path.Combine(this._newReleaseLocalFolder, "ReleaseManifest.xml");
                    }
                }
                return this._newRelease;
            }
        }

        public string NewReleaseLocalFolder {
            get {
                return this._newReleaseLocalFolder;
            }
        }

        /// <summary>
        /// Cached on first access, from whichever manifest path is current at that moment. Read it
        /// only after NewRelease or SetupForDownload has set the path.
        /// </summary>
        public ReleaseManifest NewReleaseManifest {
            get {
                if (this._newReleaseManifest == null) {
                    var xml = new XmlDocument();
                    xml.Load(this._localReleaseManifestXml);
                    this._newReleaseManifest = Utils.deserialize<ReleaseManifest>(xml.OuterXml);
                }
                return this._newReleaseManifest;
            }
        }

        public string UpdatesLocalFolder {
            get {
                return this._updatesLocalFolder;
            }
        }

        /// <summary>
        /// Copies the whole executable folder into Backup/&lt;ReleaseLocation&gt; under
        /// CommonApplicationData. Any failure is logged and clears the flag instead of being
        /// thrown; InstallFiles then refuses to install.
        /// </summary>
        public void BackupCurrentFiles(Action<string> log) {
            try {
                this._newReleaseLocalFolder = Path.Combine(this._updatesLocalFolder, this.NewRelease.ReleaseLocation);
                this._backUpDir = Path.Combine(this._backupBaseLocalFolder, this.NewRelease.ReleaseLocation);
                Utils.createDir(this._backUpDir);
                Utils.copyDirectory2(Utils.exePath, this._backUpDir);
                this._backupCreated = true;
            } catch (Exception ex) {
                this._backupCreated = false;
                log("Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Deletes every subfolder of the updates folder and then the files left directly in it;
        /// the folder itself remains.
        /// </summary>
        public void CleanupDownloadDir() {
            //Delete all files in the updates dir if directory already exists
            if (Directory.Exists(this._updatesLocalFolder)) {
                string[] dirs = Directory.GetDirectories(this._updatesLocalFolder);
                foreach (string s in dirs) {
                    Utils.fileDeleteAll(s, true);
                    Utils.directoryDelete2(s, true);
                }
                Utils.fileDeleteAll(this._updatesLocalFolder, false);
            }
        }

        public void DeleteLocalReleaseXml() {
            Utils.fileDeleteForced(this._localReleaseXml);
        }

        /// <summary>
        /// Needs SetupForDownload first for the client and the server paths. Wipes and recreates
        /// the local release folder, downloads and parses the manifest, then fetches each file. A
        /// file gets up to 3 validated attempts, and each attempt makes up to 3 tries in
        /// DownloadWithWebClient, so up to 9 fetches per file. The first file that stays invalid
        /// throws, and files already fetched stay on disk.
        /// </summary>
        public void DownloadThisRelease(Action<string> log) {
            Utils.directoryDelete2(this._newReleaseLocalFolder, true);
            Utils.createDir(this._newReleaseLocalFolder);
            DownloadWithWebClient(Path.GetFileName(this._localReleaseManifestXml), this._newReleaseServerManifestXml, this._localReleaseManifestXml);
            var xml = new XmlDocument();
            xml.Load(this._localReleaseManifestXml);
            this._newReleaseManifest = Utils.deserialize<ReleaseManifest>(xml.OuterXml);
            // A 1-based position used only for progress, e.g. "Downloading 2 out of 5 : x.dll".
            var i = 1;
            foreach (var rf in this._newReleaseManifest.ReleaseFiles) {
                int retryCount = 0;
                bool valid = false;
                do {
                    //Retry
                    retryCount++;
                    var serverFile = this._newReleaseServerFolder + rf.FileName;
                    var localFile = Path.Combine(this._newReleaseLocalFolder, rf.FileName);
                    log(string.Format("Downloading {0} out of {1} : {2}", i, this._newReleaseManifest.ReleaseFiles.Count, rf.FileName));
                    DownloadWithWebClient(string.Format("{0} ({1})", rf.FileName, this._versionToProcess), serverFile, localFile);
                    log(string.Format("Validating {0}", rf.FileName));
                    // An invalid file is deleted, so the next attempt never validates stale bytes.
                    valid = Utils.isAssemblyValid(localFile, rf.MD5Hash);
                    if (!valid) {
                        Utils.fileDeleteForced(localFile);
                        log(string.Format("Downloaded file \"{0}\" is invalid. Retrying...", rf.FileName));
                        Thread.Sleep(100);
                    }
                } while (!valid && retryCount < 3);
                i++;

                if (!valid) {
                    log(string.Format("Download failed. file \"{0}\" is invalid.", rf.FileName));
                    throw new Exception(string.Format("Download failed. Retry exceeded. file \"{0}\" is invalid.", rf.FileName));
                }
            }
            this._client.Dispose();
        }

        /// <summary>
        /// The URL is &lt;server release folder&gt;ReleaseNotes.txt, which is only set once
        /// SetupForDownload has run.
        /// </summary>
        public string GetReleaseNotes() {
            return this._client.DownloadString(this._releaseNotesUrl);
        }

        public void InstallThisRelease(Action<string> log) {
            // Version.CompareTo returns 1 only when this version is newer. For example, "2.1.0"
            // against a running "2.0.5" installs, while an equal or older version does nothing.
            // Strings that Version can't parse throw.
            if (new Version(this._versionToProcess).CompareTo(new Version(Utils.currentAssemblyVersion)) == 1) {
                if (!string.IsNullOrEmpty(this.NewRelease.RequiresRelease)) {
                    // Installs the required chain first, so the oldest needed release is copied
                    // before this one overwrites it.
                    UpdateManager.InstallRelease(this.NewRelease.RequiresRelease, log, this.IsBackupCreated);
                }
                // Passes this instance, so its manifest and local folder are used.
                UpdateManager.InstallFiles(log, this, this.IsBackupCreated);
                var fileName = Path.Combine(this._updatesLocalFolder, string.Format("Release.{0}.xml", this.NewRelease.CurrentReleaseVersion));
                log("Finishing up installation...");
                // Renames the local Release XML to Release.<version>.xml. IsThereReleaseToInstall
                // then no longer finds Release.xml, and InstallRelease can later read the file by
                // version. File.Move fails if a file with that name already exists.
                File.Move(this._localReleaseXml, fileName);
            }
        }

        /// <summary>
        /// Always checks the fixed name Release.xml, whatever name this instance was built with.
        /// </summary>
        public bool IsThereReleaseToInstall() {
            var path = Path.Combine(this._updatesLocalFolder, "Release.xml");
            var releaseXmlExists = File.Exists(path) && (new FileInfo(path)).Length > 0;
            if (releaseXmlExists) {
                var xml = new XmlDocument();
                xml.Load(path);
                var release = Utils.deserialize<Release>(xml.OuterXml);
                var localfolder = Path.Combine(this._updatesLocalFolder, release.ReleaseLocation);
                // More than one file is needed. A folder holding only ReleaseManifest.xml, for
                // example, doesn't count as a downloaded release.
                if ((Directory.Exists(localfolder) && (Directory.GetFiles(localfolder).Length > 1))) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies BackUpDir, which only BackupCurrentFiles sets, back over the executable folder.
        /// Errors are logged and reported as false instead of being thrown.
        /// </summary>
        public bool RestoreBackupFiles(Action<string> log) {
            try {
                string targetDir = Utils.exePath;
                var deletefiles = new List<Action<string>> {
                    (targetFile) => {
                        // A running .exe, .dll or .pdb can't be overwritten but can be renamed, so
                        // it is moved to .bak after any old .bak is removed. Rename failures are
                        // swallowed so the copy can go on.
                        if(targetFile.ToLower().EndsWith(".exe") || targetFile.ToLower().EndsWith(".dll") || (targetFile.ToLower().EndsWith(".pdb"))) {
                            //Delete and rename the file because we cannot overwrite a file being used.
                            try {
                                Utils.fileDeleteForced(targetFile + ".bak");
                                File.Move(targetFile, targetFile + ".bak");
                            } catch { }
                        }
                    },
                };
                Utils.copyDirectory(this.BackUpDir, targetDir, deletefiles);
                return true;
            } catch (Exception ex) {
                log("Error: " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// The client is made first because the Release XML download needs it. After parsing, every
        /// path comes from ReleaseLocation. For example, a base of ".../Updates/" with
        /// ReleaseLocation "v2.1" gives server folder ".../Updates/v2.1/", notes at
        /// ".../v2.1/ReleaseNotes.txt", the manifest at ".../v2.1/ReleaseManifest.xml" and local
        /// folder &lt;updates&gt;/v2.1.
        /// </summary>
        public void SetupForDownload(bool useProxy, string url = "", string username = "", string pass = "", string domain = "") {
            this.SetupWebClient(useProxy, url, username, pass, domain);
            this._localReleaseXml = Path.Combine(this._updatesLocalFolder, this._releaseXmlFileName);           
            if (File.Exists(this._localReleaseXml)) {
                Utils.fileDeleteForced(this._localReleaseXml);
            }
            // Used only in the empty-file error text. It reads "Release.xml ()" when the
            // parameterless constructor left the version empty.
            string release = string.Format("{0} ({1})", Path.GetFileName(this._localReleaseXml), this._versionToProcess);
            DownloadWithWebClient(release, this._releaseXmlUrl, this._localReleaseXml);
            var xml = new XmlDocument();
            xml.Load(this._localReleaseXml);
            this._newRelease = Utils.deserialize<Release>(xml.OuterXml);
            // The version now comes from the server XML, and InstallThisRelease compares that
            // value with the running assembly.
            this._versionToProcess = this._newRelease.CurrentReleaseVersion;
            this._newReleaseServerFolder = this._updatesUrlBasePath + this._newRelease.ReleaseLocation + "/";
            this._releaseNotesUrl = this._newReleaseServerFolder + "ReleaseNotes.txt";
            this._newReleaseServerManifestXml = this._newReleaseServerFolder + "ReleaseManifest.xml";
            this._newReleaseLocalFolder = Path.Combine(this._updatesLocalFolder, this._newRelease.ReleaseLocation);
            this._localReleaseManifestXml = Path.Combine(this._newReleaseLocalFolder, "ReleaseManifest.xml");
        }

        /// <summary>
        /// Removes the current local release folder and the local Release XML.
        /// </summary>
        public void DeleteDownloadedFiles() {
            Utils.fileDeleteAll(this.NewReleaseLocalFolder, true);
            Utils.directoryDelete2(this.NewReleaseLocalFolder, true); // Deletes the folder
            File.Delete(this._localReleaseXml);
        }

        /// <summary>
        /// Throws before touching any file unless a backup exists. For each manifest entry, an
        /// existing .exe, .dll or .pdb in the executable folder is renamed to .bak, with any older
        /// .bak removed first because File.Move won't overwrite. The downloaded copy is then placed
        /// in its target folder.
        /// </summary>
        private static void InstallFiles(Action<string> log, UpdateManager updMgr, bool backUpCreated) {
            if (backUpCreated) {
                var manifest = updMgr.NewReleaseManifest;
                string targetDir = Utils.exePath;
                //First backup and rename all executable files
                foreach (var rf in manifest.ReleaseFiles) {
                    // ToLower makes the extension check case-insensitive, so "App.EXE" matches
                    // too.
                    if(rf.FileName.ToLower().EndsWith(".exe") || rf.FileName.ToLower().EndsWith(".dll") || (rf.FileName.ToLower().EndsWith(".pdb"))) {
                        //Delete and rename the file because we cannot overwrite a file being used.
                        var orgFile = Path.Combine(targetDir, rf.FileName);
                        var backupFile = orgFile + ".bak";
                        Utils.fileDeleteForced(backupFile);
                        if (File.Exists(orgFile)) {
                            File.Move(orgFile, backupFile);
                        }
                    }
                    string installDir = targetDir;
                    if (rf.InstallPath.Path != ".") {
                        //Add to the install path
                        installDir = Path.Combine(targetDir, rf.InstallPath.Path);
                    }
                    var installFileName = Path.Combine(installDir, rf.FileName);
                    var sourceFile = Path.Combine(updMgr.NewReleaseLocalFolder, rf.FileName);
                    log(string.Format("Installing file \"{0}\" to {1}", rf.FileName, installFileName));
                    // Overwrite is on, so files that were not renamed are replaced in place.
                    File.Copy(sourceFile, installFileName, true);
                }
            } else {
                throw new Exception("Unable to proceed with the installation.\nReason: Backup creation failed");
            }
        }

        /// <summary>
        /// Builds a manager for the given version, which reads the local
        /// Release.&lt;version&gt;.xml through NewRelease, and recurses through its requirement
        /// before copying its files. Recursion stops at a release that isn't newer than the running
        /// assembly. Example: running 2.0, installing 3.0, which requires 2.5, which requires 2.0.
        /// The 2.0 step does nothing, then 2.5 is installed, then 3.0.
        /// </summary>
        private static void InstallRelease(string version, Action<string> log, bool backUpCreated) {
            if (new Version(version).CompareTo(new Version(Utils.currentAssemblyVersion)) == 1) {
                var updMgr = new UpdateManager(version);
                if (!string.IsNullOrEmpty(updMgr.NewRelease.RequiresRelease)) {
                    UpdateManager.InstallRelease(updMgr.NewRelease.RequiresRelease, log, backUpCreated);
                }
                UpdateManager.InstallFiles(log, updMgr, backUpCreated);
            }
        }

        private IWebProxy CreateProxy(string url, string username, string pass, string domain) {
            // The second argument makes requests to local addresses skip the proxy.
            IWebProxy proxy = new WebProxy(url, true);
            proxy.Credentials = new NetworkCredential {
                UserName = username,
                Password = pass,
                Domain = domain
            };
            return proxy;
        }

        /// <summary>
        /// Up to 3 tries, each after a 3-second pause, the first try included, so every file takes
        /// at least 3 seconds. A zero-length result counts as a failure. On the third failure the
        /// last exception is rethrown to the caller.
        /// </summary>
        private void DownloadWithWebClient(string friendlyname, string server, string local) {
            for (int i = 1; i <= 3; i++) {
                try {
                    System.Threading.Thread.Sleep(3000);
                    this._client.DownloadFile(server, local);
                    var downloaded = new FileInfo(local);
                    if (downloaded.Length == 0) {
                        //Retried below; the third time the procedure exits
                        throw new Exception(string.Format("Downloading of {0} failed. File is empty", friendlyname));
                    }
                    break;
                } catch {
                    //Retry. Its here just in case there are a large number of downloads and webclient chokes due to
                    //internal implementation of WebClient
                    if (i == 3) {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Calls to this method are dropped unless DEBUG is defined. It points the feed, updates
        /// and backup folders at the beta locations, so it only affects paths built after it runs.
        /// </summary>
        [Conditional("DEBUG")]
        private void SetupDownloadPathForDebug() {
            this._updatesUrlBasePath = "http://updates.example/Data/Sites/1/Tresi/UpdatesBeta/";
            this._updatesLocalFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Tresi/UpdatesBeta");
            this._backupBaseLocalFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Tresi/BackupBeta");
        }

        /// <summary>
        /// Bypassing the cache keeps a cached, stale Release XML or manifest from being returned.
        /// UseDefaultCredentials sends the current Windows user's credentials to the update server;
        /// the proxy, when used, gets the credentials given here.
        /// </summary>
        private void SetupWebClient(bool useProxy, string url = "", string username = "", string pass = "", string domain = "") {
            this._client = new WebClient();
            this._client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
            if (useProxy) {
                IWebProxy proxy = CreateProxy(url, username, pass, domain);
                this._client.Proxy = proxy;
            }
            this._client.UseDefaultCredentials = true;
        }       
    }
}
