/*
 * Holds the state behind a cookie editor: text fields for a new cookie's name, value, domain and
 * path, an observable collection of CookieModel items with one selected item, and commands for
 * new, delete-selected and save-all. Every accessor first checks initializationStage and calls
 * FailInit while it is below 1, so nothing here can be read or written until construction has set
 * it. Some flags are derived rather than stored by callers. CanDelete is computed from
 * SelectedCookie on each read, HasNameAndValue is recomputed whenever Name or Value is set, and
 * CanSaveAll ORs in collectionItemRemoved before storing and then prompts saveAllCommand to
 * re-check whether it can execute.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.FSharp.Core;
using BraviNo.Tresi.DataAccess;
using static Microsoft.FSharp.Core.LanguagePrimitives;

namespace BraviNo.Tresi
{
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class CookieEditorViewModel : ViewModelBase
    {
        internal string name;
        internal string value;
        internal string domain;
        internal string path;
        /// <summary>
        /// Cached result of "name and value are both non-blank". The Name and Value setters rewrite
        /// it, so it stays in step with them.
        /// </summary>
        internal bool hasNameAndValue;
        internal bool canSaveAll;
        /// <summary>
        /// Once this is true, the CanSaveAll setter stores true whatever argument it gets, so a
        /// removal keeps save-all enabled.
        /// </summary>
        internal bool collectionItemRemoved;
        internal CookieModel selectedCookie;
        internal ObservableCollection<CookieModel> cookies;
        internal RelayCommand newCookieCommand;
        internal RelayCommand deleteSelectedCommand;
        internal RelayCommand saveAllCommand;
        /// <summary>
        /// Readiness marker shared by every property. It is read with Volatile.Read, so a value
        /// written by the constructing thread is seen, and any value below 1 makes the accessor
        /// call FailInit.
        /// </summary>
        internal int initializationStage;

        public RelayCommand DeleteSelectedCommand
        {
            get
            {
                // Same readiness guard as every other accessor in this class: below stage 1,
                // FailInit is called before the field is touched.
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return deleteSelectedCommand;
            }
        }

        public bool CanDelete
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                // Has no backing field and is recomputed on each read. The SelectedCookie setter
                // raises its change notification because nothing else would.
                return SelectedCookie != null;
            }
        }

        public CookieModel SelectedCookie
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return selectedCookie;
            }

            set
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                RaiseAndSetIfChanged(ref selectedCookie, value, "SelectedCookie");
                // CanDelete depends on the selection, so bindings must be told to re-read it after
                // every assignment, including assigning null.
                OnPropertyChanged("CanDelete");
            }
        }

        public string Name
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return name;
            }

            set
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                RaiseAndSetIfChanged(ref name, value, "Name");
                // The field is written directly instead of through the HasNameAndValue setter, so
                // the notification is raised by hand. For example, Name "sid" with Value "  "
                // gives false, and once Value becomes "abc" it gives true.
                hasNameAndValue = !string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(this.value);
                OnPropertyChanged("HasNameAndValue");
            }
        }

        public bool CanSaveAll
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return canSaveAll;
            }

            set
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                // The stored value is the argument OR collectionItemRemoved. For example, setting
                // false after an item was removed still stores true.
                RaiseAndSetIfChanged(ref canSaveAll, value || collectionItemRemoved, "CanSaveAll");
                // Runs after every set, even when the stored value did not change. It requires
                // saveAllCommand to be assigned before CanSaveAll is first set.
                saveAllCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand SaveAllCommand
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return saveAllCommand;
            }
        }

        public RelayCommand NewCookieCommand
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return newCookieCommand;
            }
        }

        public ObservableCollection<CookieModel> Cookies
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return cookies;
            }
        }

        public string Value
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return value;
            }

            set
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                RaiseAndSetIfChanged(ref this.value, value, "Value");
                // Mirrors the Name setter from the Value side. Here this.value names the field, as
                // opposed to the setter's implicit value argument, so the check uses the value
                // just stored.
                hasNameAndValue = !string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(this.value);
                OnPropertyChanged("HasNameAndValue");
            }
        }

        public bool HasNameAndValue
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return hasNameAndValue;
            }

            set
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                // A value set here holds only until the next Name or Value assignment recomputes
                // and overwrites the field.
                RaiseAndSetIfChanged(ref hasNameAndValue, value, "HasNameAndValue");
            }
        }

        public string Domain
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return domain;
            }

            set
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                // Domain and Path feed no derived flag, so setting them raises only their own
                // notification.
                RaiseAndSetIfChanged(ref domain, value, "Domain");
            }
        }

        public string Path
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return path;
            }

            set
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                RaiseAndSetIfChanged(ref path, value, "Path");
            }
        }
    }
}
