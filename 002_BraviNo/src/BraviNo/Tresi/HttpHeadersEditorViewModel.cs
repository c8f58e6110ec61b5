/*
 * Holds the state behind an HTTP header editor: an observable collection of HttpHeaderModel items
 * with one selected item, a selection message, flags for saving and restarting the connection, and
 * commands for new, delete-selected and save-all. Every accessor checks initializationStage and
 * calls FailInit while it is below 1, so construction must finish before any binding reads a
 * property. CanDelete is computed from SelectedHttpHeader, and the selection setter raises its
 * notification. The CanSaveAll setter ORs in collectionItemRemoved, so a removed item keeps saving
 * enabled. CanRestartConnection has only a getter here, while RestartConnection can be set freely.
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
    public partial class HttpHeadersEditorViewModel : ViewModelBase
    {
        internal string selectionMessage;
        internal HttpHeaderModel selectedHttpHeader;
        internal bool canSaveAll;
        /// <summary>
        /// When true, it forces every CanSaveAll assignment to store true.
        /// </summary>
        internal bool collectionItemRemoved;
        /// <summary>
        /// The settable restart choice, stored and reported as is, with no check against
        /// canRestartConnection in the setter.
        /// </summary>
        internal bool restartConnection;
        /// <summary>
        /// Read-only through its property, so outside code cannot change whether a restart is
        /// offered.
        /// </summary>
        internal bool canRestartConnection;
        internal ObservableCollection<HttpHeaderModel> headers;
        internal RelayCommand newHeaderCommand;
        internal RelayCommand deleteSelectedCommand;
        internal RelayCommand saveAllCommand;
        /// <summary>
        /// Readiness marker read with Volatile.Read by every accessor. Any value below 1 leads to
        /// FailInit.
        /// </summary>
        internal int initializationStage;

        public RelayCommand DeleteSelectedCommand
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return deleteSelectedCommand;
            }
        }

        public HttpHeaderModel SelectedHttpHeader
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return selectedHttpHeader;
            }

            set
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                RaiseAndSetIfChanged(ref selectedHttpHeader, value, "SelectedHttpHeader");
                // CanDelete has no field of its own, so bindings are told to re-read it after each
                // selection change.
                OnPropertyChanged("CanDelete");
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

                // Recomputed on every read. It is false whenever nothing is selected.
                return SelectedHttpHeader != null;
            }
        }

        public bool RestartConnection
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return restartConnection;
            }

            set
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                // Only notifies for RestartConnection. No other flag or command is refreshed.
                RaiseAndSetIfChanged(ref restartConnection, value, "RestartConnection");
            }
        }

        public bool CanRestartConnection
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return canRestartConnection;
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

                // For example, setting false after a removal still stores true. No command
                // notification follows, so the CanSaveAll property change is the only signal here.
                RaiseAndSetIfChanged(ref canSaveAll, value || collectionItemRemoved, "CanSaveAll");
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

        public ObservableCollection<HttpHeaderModel> Headers
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return headers;
            }
        }

        public RelayCommand NewHeaderCommand
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return newHeaderCommand;
            }
        }

        public string SelectionMessage
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return selectionMessage;
            }

            set
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                // Plain stored text with no derived state and no validation.
                RaiseAndSetIfChanged(ref selectionMessage, value, "SelectionMessage");
            }
        }
    }
}
