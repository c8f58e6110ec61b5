/*
 * Tree node for one hub method: it stores a FunctionInfo and looks up its connection and hub
 * through NodeLocator, starting from its parent node.
 */
using System;
using System.Windows;
using Bootstrap;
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
    public class HubMethodViewModel : TreeItemViewModel
    {
        internal FSharpOption<FunctionInfo> info;

        public FunctionInfo FunctionInfo
        {
            get { return info == null ? null : info.Value; }
            set { info = value == null ? null : FSharpOption<FunctionInfo>.Some(value); }
        }

        public ConnectionViewModel GetConnection()
        {
            // Needs a parent: with none, parent holds None (null) and reading Value fails before
            // NodeLocator is reached.
            return NodeLocator.FindConnection(base.parent.Value);
        }

        public HubInfo GetHub()
        {
            return NodeLocator.FindHubInfo(base.parent.Value);
        }
    }
}
