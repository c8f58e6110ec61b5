/*
 * Tree node for a project that records a folder path; the path can be set but has no getter here.
 */
using System;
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
    public class ProjectViewModel : TreeItemViewModel
    {
        internal string projectFolder;

        public string ProjectFolder
        {
            set
            {
                // Passes the value with its property name to RaiseAndSetIfChanged, as the base
                // class's properties do.
                RaiseAndSetIfChanged<string>(ref projectFolder, value, "ProjectFolder");
            }
        }
    }
}
