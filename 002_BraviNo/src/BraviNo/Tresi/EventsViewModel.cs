/*
 * Tree node that carries an array of FunctionInfo, held internally as an F# option so that
 * assigning null becomes None. Both accessors first check the initialized counter and stop through
 * FailInit unless it is at least 1, so that counter has to be raised before Functions is read or
 * written.
 */
using System;
using System.Threading;
using System.Windows;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Linq;
using Microsoft.FSharp.Linq.RuntimeHelpers;
using Microsoft.FSharp.Quotations;

namespace BraviNo.Tresi
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class EventsViewModel : TreeItemViewModel
    {
        internal FSharpOption<FunctionInfo[]> functions;

        internal int initialized;

        public FunctionInfo[] Functions
        {
            get
            {
                if (Volatile.Read(ref initialized) < 1)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailInit();
                }
                return functions.Value;
            }
            set
            {
                if (Volatile.Read(ref initialized) < 1)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailInit();
                }
                if (value == null)
                {
                    // A null array is stored as None, which F# represents as null.
                    functions = null;
                    return;
                }
                functions = FSharpOption<FunctionInfo[]>.Some(value);
            }
        }
    }
}
