/*
 * Holds the credential settings edited in a dialog and turns them into an ICredentials for network
 * requests. Two checkbox properties are views of one boolean field, so each of their setters
 * raises change notification for the other. GetCredential reads that same field to choose between
 * the process's default credentials and a NetworkCredential built from the user DTO.
 */
namespace BraviNo.Tresi
{
    using DataAccess;
    using Microsoft.FSharp.Core;
    using System;
    using System.Net;
    using System.Windows;

    [Serializable]
    public partial class AuthEditorViewModel : ViewModelBase
    {
        internal string name;

        public string Name
        {
          get { return this.name; }
          set
            {
                this.RaiseAndSetIfChanged(ref this.name, value);
                // The flag is recomputed from both the name and value fields, so it reflects the
                // value field as it stands when Name is assigned. For example, a name of "token"
                // with a value of "  " gives false.
                this.hasNameAndValue = 
                    !string.IsNullOrWhiteSpace(this.name) &&
                    !string.IsNullOrWhiteSpace(this.value);
                // The flag is written straight to its field rather than through
                // RaiseAndSetIfChanged, so its notification has to be raised by hand.
                this.OnPropertyChanged("HasNameAndValue");
            }
        }

        internal string value;

        internal string domain;

        internal string path;

        internal bool hasNameAndValue;

        internal bool canRestartConnection;

        public bool CanRestartConnection
        {
            get { return this.canRestartConnection; }
        }

        internal bool restartConnection;

        public bool RestartConnection
        {
            get { return this.restartConnection; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.restartConnection, value);
            }
        }

        internal bool canSendCredentials;

        public bool CanSendCredentials
        {
            get { return this.canSendCredentials; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.canSendCredentials, value);
                // Raised so that bindings on IsUsingWindowsAccount re-read it whenever the
                // credentials option changes.
                this.OnPropertyChanged("IsUsingWindowsAccount");
            }
        }

        internal bool isUsingWindowsAccount;

        public bool IsUsingWindowsAccount
        {
            get { return this.isUsingWindowsAccount; }
            set
            {
                // The explicit property name matters because the same field also backs
                // IsUsingDefaultWindowsAccount, whose setter passes its own name.
                this.RaiseAndSetIfChanged(ref this.isUsingWindowsAccount, value, "IsUsingWindowsAccount");
                this.OnPropertyChanged("IsUsingDefaultWindowsAccount");
            }
        }

        public bool IsUsingDefaultWindowsAccount
        {
            get { return !this.isUsingWindowsAccount; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.isUsingWindowsAccount, !value, "IsUsingDefaultWindowsAccount");
                // Both checkboxes read the one field, so the other property is raised too.
                this.OnPropertyChanged("IsUsingWindowsAccount");
            }
        }

        internal BasicAuthDTO userDto;
        public BasicAuthDTO UserDTO
        {
            get { return this.userDto; }
        }

        public string Domain
        {
            get { return domain; }
            set { this.RaiseAndSetIfChanged(ref domain, value); }
        }

        /// <summary>
        /// When isUsingWindowsAccount is false this returns the default credentials of the running
        /// process. When it is true it builds a NetworkCredential from userDto's username, password
        /// and domain, so userDto must be set whenever that option is on.
        /// </summary>
        public ICredentials GetCredential()
        {
            if (!this.isUsingWindowsAccount) {
                return CredentialCache.DefaultCredentials;
            }
            else {
                return new NetworkCredential(this.userDto.username, this.userDto.password, this.userDto.domain);
            }            
        }

    }
}
