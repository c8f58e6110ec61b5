/*
 * Data shapes for the update feed. A Release is read from a Release XML file. A ReleaseManifest
 * lists each ReleaseFile to download and install. UpdateManager fills both from XML through
 * Utils.deserialize.
 */
namespace BraviNo.Tresi.Updater {
    using System;
    using System.Collections.Generic;

    public class Release {

        public string CurrentReleaseVersion {
            get;
            set;
        }

        public DateTime ReleaseDate {
            get;
            set;
        }

        public string ReleaseLocation {
            get;
            set;
        }

        public string ReleaseName {
            get;
            set;
        }

        /// <summary>
        /// A version string. When it is non-empty, UpdateManager installs that release first,
        /// before this one, following each release's own requirement in turn.
        /// </summary>
        public string RequiresRelease {
            get;
            set;
        }
    }

    public class ReleaseFile {

        public string FileName {
            get;
            set;
        }

        public InstallPath InstallPath {
            get;
            set;
        }

        public bool IsNew {
            get;
            set;
        }

        /// <summary>
        /// Given with the downloaded file to Utils.isAssemblyValid; a mismatch makes UpdateManager
        /// delete the file and download it again.
        /// </summary>
        public string MD5Hash {
            get;
            set;
        }

        public string Version {
            get;
            set;
        }
    }

    public class ReleaseManifest {
        /// <summary>
        /// Starts with an empty list, so a new manifest never has a null ReleaseFiles.
        /// </summary>
        public ReleaseManifest() {
            this.ReleaseFiles = new List<ReleaseFile>();
        }

        public List<ReleaseFile> ReleaseFiles {
            get;
            set;
        }
    }
}
