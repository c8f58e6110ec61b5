/*
 * Describes where a release file goes: a folder path and a relative flag.
 */
namespace BraviNo.Tresi.Updater {
    public class InstallPath {

        public bool IsRelative {
            get;
            set;
        }

        public string Path {
            get;
            set;
        }
    }
}
