// Replacement of LUE's small services: random numbers, the service registry, the tree node
// interface and the region manager.
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace LUE.Helpers
{
    public static class RandomRNG
    {
        /// <summary>
        /// A random number from min up to, not including, max.
        /// </summary>
        public static int Next(int min, int max) => RandomNumberGenerator.GetInt32(min, max);
    }
}

namespace LUE.Services
{
    public static class Service
    {
        private static readonly ConcurrentDictionary<Type, object> services = new ConcurrentDictionary<Type, object>();

        public static void Register<T>(T instance) => services[typeof(T)] = instance;

        /// <summary>
        /// Resolves on first use: the instance registered by then, or null.
        /// </summary>
        public static Lazy<T> GetServiceLazy<T>() where T : class =>
            new Lazy<T>(() => services.TryGetValue(typeof(T), out var instance) ? (T)instance : null);
    }
}

namespace LUE.Interfaces
{
    public interface IAsyncTreeNode
    {
        string NodeName { get; }

        string GetNodeFullName();

        Task OnExpandAsync();
    }
}

namespace LUE.Navigator.Region
{
    /// <summary>
    /// Named regions of a view; Clear empties them all. Nothing here adds a region, so this
    /// stand-in holds none.
    /// </summary>
    public class RegionManager
    {
        public void Clear()
        {
        }
    }
}
