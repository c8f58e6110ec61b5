/*
 * Walks up a view-model tree from a given node to the nearest enclosing connection or hub service.
 * Both methods return on a match; otherwise the node must be a tree item, and the walk moves to
 * its parent.
 */
using System;
using Microsoft.FSharp.Core;

namespace Bootstrap
{
    static class NodeLocator
    {
        internal static global::BraviNo.Tresi.ConnectionViewModel FindConnection(object node)
        {
            
            while (node != null)
            {
                if (node is global::BraviNo.Tresi.ConnectionViewModel)
                {
                    return node as global::BraviNo.Tresi.ConnectionViewModel;
                }
            
                // Only tree items have a parent link, so any other non-matching type ends the walk
                // with an error.
                if (!(node is global::BraviNo.Tresi.TreeItemViewModel))
                {
                    throw new Exception("Unknown node");
                }
            
                node = ((global::BraviNo.Tresi.TreeItemViewModel)node).parent.Value;
            }
            
            // Reached when the walk hits null, including when the starting node itself is null.
            throw new Exception("url not found");
        }

        internal static global::BraviNo.Tresi.HubInfo FindHubInfo(object node)
        {
            
            while (node != null)
            {
                if (node is global::BraviNo.Tresi.HubServiceViewModel)
                {
                    return ((global::BraviNo.Tresi.HubServiceViewModel)node).HubInfo;
                }
            
                if (!(node is global::BraviNo.Tresi.TreeItemViewModel))
                {
                    throw new Exception("Unknown node");
                }
            
                node = ((global::BraviNo.Tresi.TreeItemViewModel)node).parent.Value;
            }
            
            throw new Exception("url not found");
        }
    }
}
