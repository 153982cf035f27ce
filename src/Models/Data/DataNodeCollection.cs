/*
 * Keeps a parent's children unique by id and ordered by Priority, then Header. Find returns the
 * cached node, or creates, initialises and inserts a new one at its sorted position. RemoveById
 * drops a node from both the cache and the list. A lock on the id cache serialises the two
 * operations.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Swordfish.NET.Collections;

namespace AnalyzeUI.Engine.Models.Data
{
    public class DataNodeCollection : ConcurrentObservableCollection<DataNode>
    {
        #region Methods

        #region Public

        public DataNodeCollection(DataNode parent) : base(compatibleMode: true)
        {
            this.parent = parent;
        }

        public DataNode Find(string id, int priority, Action<DataNode> initAction)
        {
            lock (cache)
            {
                // On a hit, the priority and initAction arguments are ignored and the existing
                // node is returned unchanged.
                if (cache.TryGetValue(id, out var node))
                    return node;

                cache[id]    = node    = new DataNode{ Id = id, Priority = priority, Parent=parent, EngineContext = parent?.EngineContext};
                // initAction runs before DefaultExpanded and BinarySearch because both read what
                // it sets: the view type decides collapsing and Header feeds the sort. A node's
                // position is fixed on insert, so later changes to Header or Priority do not move
                // it.
                initAction(node);
                DefaultExpanded(node);

                int index = BinarySearch(node);
                Insert(index, node);

                return node;
            }
        }

        public void RemoveById(string id)
        {
            lock (cache)
            {
                if (cache.TryGetValue(id, out var node))
                {
                    cache.Remove(id);
                    Remove(node);
                }
            }
        }

        #endregion

        #region Private

        /// <summary>
        ///     This binary search finds the index that keeps the collection sorted
        /// </summary>
        private int BinarySearch(DataNode item)
        {
            // A negative result is the complement of the first larger element's index. For
            // priorities 0, 0, 5 and a new node of priority 3, the search returns ~2, giving index
            // 2. An equal match returns that match's index.
            int insertIndex = ImmutableList.BinarySearch(item, comparisonComparer);
            if (insertIndex < 0)
            {
                insertIndex = ~insertIndex;
            }

            return insertIndex;
        }

        private static bool DefaultExpanded(DataNode node)
        {
            // Only None, Data and App nodes are collapsed; every other type keeps the default
            // IsExpanded of true.
            switch (node.View.Type)
            {
                // 默认折叠
                case DataNodeType.None:
                case DataNodeType.Data:
                case DataNodeType.App:
                    node.IsExpanded = false;
                    break;

                default:
                    break;
            }

            return true;
        }

        #endregion

        #endregion

        #region Fields

        private readonly Dictionary<string, DataNode> cache = new Dictionary<string, DataNode>();

        private readonly DataNode parent;

        private static readonly ComparisonComparer comparisonComparer = new ComparisonComparer();

        #endregion

        #region Types

        private sealed class ComparisonComparer : IComparer<DataNode>
        {
            #region IComparer<T> Members

            /// <summary>
            /// Null sorts before any node. Equal priorities fall back to a case-insensitive Header
            /// comparison in the current culture; otherwise lower Priority values come first.
            /// </summary>
            public int Compare(DataNode a, DataNode b)
            {
                if (b == null)
                {
                    return 1;
                }

                if (a == null)
                {
                    return -1;
                }

                if (a.Priority == b.Priority)
                {
                    return string.Compare(a.Header, b.Header, ignoreCase: true, culture: CultureInfo.CurrentCulture);
                }

                return a.Priority.CompareTo(b.Priority);
            }

            #endregion
        }

        #endregion
    }
}
