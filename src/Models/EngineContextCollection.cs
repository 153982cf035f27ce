/*
 * Holds the package contexts that belong to one EngineContextManager and keeps the manager's node
 * tree in step with them. Add links a context to the manager's dialog host, region manager, root
 * node and case id and attaches its root node; Remove detaches that node and subtracts its counts
 * from the case totals.
 */
using System.Collections.Generic;

namespace AnalyzeUI.Engine.Models
{
    public class EngineContextCollection : IEnumerable<EngineContext>
    {
        readonly EngineContextManager parent;
        readonly List<EngineContext> contexts = new List<EngineContext>();
        public EngineContextCollection(EngineContextManager parent)
        {
            this.parent = parent;
        }

        internal int Count => contexts.Count;
        
        internal void Add(EngineContext context)
        {
            contexts.Add(context);
            context.ContextManager = parent;
            context.DialogHost = parent.DialogHost;
            context.RegionManager = parent.RegionManager;
            // Each package root node is parented under the case root and tagged with the case id
            // under "caseId".
            context.DataContext.RootNode.Parent = parent.RootNode;
            context.DataContext.RootNode.Context.Set("caseId", parent.Id);
            parent.RootNode.Nodes.Add(context.DataContext.RootNode);
        }

        internal void Remove(EngineContext context)
        {
            contexts.Remove(context);
            parent.RootNode.Nodes.Remove(context.DataContext.RootNode);
            // Subtracting the removed package's counts keeps the case totals equal to the sum of
            // the remaining packages.
            parent.RootNode.Total -= context.DataContext.RootNode.Total;
            parent.RootNode.TotalRecovery -= context.DataContext.RootNode.TotalRecovery;
        }

        /// <summary>
        /// Yields from the live list, so removing a context while enumerating makes List throw;
        /// callers that remove copy the items first, as CloseAsync does with ToArray.
        /// </summary>
        public IEnumerator<EngineContext> GetEnumerator()
        {
            foreach (var context in contexts)
            {
                yield return context;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
