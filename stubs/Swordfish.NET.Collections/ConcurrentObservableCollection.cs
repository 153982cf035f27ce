// Replacement of Swordfish.NET.Collections' ConcurrentObservableCollection<T>: a thread-safe list
// whose readers work on an immutable snapshot and whose changes raise collection-change events.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Threading;

namespace Swordfish.NET.Collections
{
    public class ConcurrentObservableCollection<T> : IEnumerable<T>, INotifyCollectionChanged
    {
        private readonly object sync = new object();
        private ImmutableList<T> items = ImmutableList<T>.Empty;

        /// <summary>
        /// In compatible mode every change is raised as a single-item event (or Reset for Clear),
        /// which is the only form WPF's collection views accept; this replacement always raises
        /// that form.
        /// </summary>
        public ConcurrentObservableCollection(bool compatibleMode = false)
        {
        }

        private ImmutableList<(NotifyCollectionChangedEventHandler Handler, SynchronizationContext Context)> handlers =
            ImmutableList<(NotifyCollectionChangedEventHandler, SynchronizationContext)>.Empty;

        /// <summary>
        /// Each handler is called on the SynchronizationContext that was current when it
        /// subscribed (posted, in order), directly when there was none or it is the current one.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                lock (sync) handlers = handlers.Add((value, SynchronizationContext.Current));
            }
            remove
            {
                lock (sync)
                {
                    var index = handlers.FindIndex(x => x.Handler == value);
                    if (index >= 0) handlers = handlers.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// A snapshot of the items at the time of the call; later changes do not alter it.
        /// </summary>
        public ImmutableList<T> ImmutableList => items;

        public void Add(T item)
        {
            int index;
            lock (sync)
            {
                index = items.Count;
                items = items.Add(item);
            }
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public void Insert(int index, T item)
        {
            lock (sync)
            {
                items = items.Insert(index, item);
            }
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool Remove(T item)
        {
            int index;
            lock (sync)
            {
                index = items.IndexOf(item);
                if (index < 0)
                {
                    return false;
                }
                items = items.RemoveAt(index);
            }
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        public void Clear()
        {
            lock (sync)
            {
                items = ImmutableList<T>.Empty;
            }
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Raise(NotifyCollectionChangedEventArgs args)
        {
            foreach (var (handler, context) in handlers)
            {
                if (context == null || context == SynchronizationContext.Current)
                {
                    handler(this, args);
                }
                else
                {
                    context.Post(_ => handler(this, args), null);
                }
            }
        }
    }
}
