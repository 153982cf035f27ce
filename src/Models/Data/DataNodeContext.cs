/*
 * Stores arbitrary values per string key in a concurrent dictionary, creating a value on first
 * read, overwriting on write and merging in another context's entries.
 */
namespace AnalyzeUI.Engine.Models.Data
{
    using System;
    using System.Collections.Concurrent;

    public sealed class DataNodeContext
    {
        private readonly ConcurrentDictionary<string, object> context = new ConcurrentDictionary<string, object>();

        public T Get<T>(string key, Func<T> initAction = null)
        {
            // A missing key gets initAction's result, or default(T) when no initAction is given;
            // the cast throws if the key already holds a value of another type.
            return (T)this.context.GetOrAdd(key, _ => initAction != null ? initAction() : default(T));
        }

        public void Set<T>(string key, T value)
        {
            this.context.AddOrUpdate(key, value, (_, __) => value);
        }

        public void Clone(DataNodeContext nodeContext)
        {
            foreach (var kv in nodeContext.context)
            {
                // Entries are copied by reference, and keys already present here are overwritten;
                // keys found only in this context stay.
                this.context.AddOrUpdate(kv.Key, kv.Value, (_, __) => kv.Value);
            }
        }
    }
}
