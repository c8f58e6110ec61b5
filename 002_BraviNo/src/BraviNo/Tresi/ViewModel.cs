/*
 * Tree-item view models keep their data in F# option fields behind plain properties. A header
 * model exposes a headers DTO and a save command whose availability follows a CanSave flag.
 */
using System;
using Microsoft.FSharp.Core;

namespace BraviNo.Tresi {
    [Serializable]
    public class ConnectionViewModel : TreeItemViewModel {
        /// <summary>
        /// F# represents None as null, so a null field here means no connection is set, and the
        /// getter then throws on Value.
        /// </summary>
        internal FSharpOption<ConnectionInfo> conInfo;
        public ConnectionInfo ConnectionInfo {
            get { return this.conInfo.Value; }
            set {
                // A null value is stored as None and any other value is wrapped in Some.
                if (ReferenceEquals(value, null)) {
                    this.conInfo = null;
                } else {
                    this.conInfo = FSharpOption<ConnectionInfo>.Some(value);
                }
            }
        }
        public string BaseUrl {
            // Reads through the same option, so it fails the same way when no connection is set.
            get { return this.conInfo.Value.url; }
        }
    }
    [Serializable]
    public class HubServiceViewModel : TreeItemViewModel {
        /// <summary>
        /// Uses the same null-as-None storage as the connection model.
        /// </summary>
        internal FSharpOption<HubInfo> info;
        public HubInfo HubInfo {
            get { return this.info.Value; }
            set {
                if (ReferenceEquals(value, null)) {
                    this.info = null;
                } else {
                    this.info = FSharpOption<HubInfo>.Some(value);
                }
            }
        }
    }
    [Serializable]
    public partial class HttpHeaderModel : ViewModelBase {
        internal DataAccess.HttpHeadersDTO header;
        internal RelayCommand saveCommand;
        internal bool canSave;
        public DataAccess.HttpHeadersDTO HttpHeadersDTO {
            get { return this.header; }
        }
        public RelayCommand SaveHeaderCommand {
            get { return this.saveCommand; }
        }
        public bool CanSave {
            get { return this.canSave; }
            set {
                base.RaiseAndSetIfChanged(ref canSave, value, "CanSave");
                // Runs even when the value did not change, so bound controls re-query whether
                // saving is allowed on every set.
                this.saveCommand.RaiseCanExecuteChanged();
            }
        }
    }
}
