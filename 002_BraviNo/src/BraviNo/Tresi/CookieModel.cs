/*
 * Wraps one CookieDTO as a bindable item, adding a SaveCommand and a CanSave flag. Every accessor
 * calls FailInit until initializationStage reaches 1. Setting CanSave stores the flag and then
 * asks saveCommand to re-evaluate whether it can execute.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Core;
using BraviNo.Tresi.DataAccess;
using static Microsoft.FSharp.Core.LanguagePrimitives;

namespace BraviNo.Tresi
{
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class CookieModel : ViewModelBase
    {
        /// <summary>
        /// Exposed only through the read-only CookieDTO property, so outside code cannot swap the
        /// wrapped DTO, though it can use the object it gets back.
        /// </summary>
        internal CookieDTO cook;
        internal bool canSave;
        internal RelayCommand saveCommand;
        /// <summary>
        /// Readiness marker read with Volatile.Read. Each accessor calls FailInit while it is below
        /// 1.
        /// </summary>
        internal int initializationStage;

        public CookieDTO CookieDTO
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return cook;
            }
        }

        public RelayCommand SaveCommand
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return saveCommand;
            }
        }

        public bool CanSave
        {
            get
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                return canSave;
            }

            set
            {
                if (Volatile.Read(ref initializationStage) < 1)
                {
                    IntrinsicFunctions.FailInit();
                }

                RaiseAndSetIfChanged(ref canSave, value, "CanSave");
                // Called on every set, so saveCommand must already be assigned. Otherwise CanSave
                // cannot be set.
                saveCommand.RaiseCanExecuteChanged();
            }
        }
    }
}
