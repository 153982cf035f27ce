// Replacement of AnalyzeKit's factory, snapshot reader and version check over a package folder.
using System;
using System.Collections.Generic;
using System.IO;
using AnalyzeKit.Factory.Search;
using AnalyzeKit.Factory.Snapshot;
using AnalyzeKit.Storage;
using Newtonsoft.Json;

namespace AnalyzeKit.Factory
{
    public static class AnalyzeKitFactory
    {
        private static readonly Dictionary<(string, string, string, StorageSetting), IStorageProvider> storageProviders = new();

        /// <summary>
        /// One provider per package, parser key, source app and setting, kept until
        /// RemoveStorageProvider.
        /// </summary>
        public static IStorageProvider CreateStorageProvider(string packagePath, string parserKey, string sourceApp, StorageSetting setting)
        {
            lock (storageProviders)
            {
                var key = (packagePath, parserKey, sourceApp, setting);
                if (!storageProviders.TryGetValue(key, out var provider))
                {
                    storageProviders[key] = provider = new StorageProvider(StorageFile(packagePath, parserKey, sourceApp), setting);
                }
                return provider;
            }
        }

        public static void RemoveStorageProvider(IStorageProvider provider)
        {
            lock (storageProviders)
            {
                foreach (var item in storageProviders)
                {
                    if (ReferenceEquals(item.Value, provider))
                    {
                        storageProviders.Remove(item.Key);
                        break;
                    }
                }
            }
        }

        public static SnapshotProvider CreateSnapshotProvider(string packagePath) => new SnapshotProvider(packagePath);

        public static SearchProvider CreateSearchProvider(string packagePath, StorageSetting setting) => new SearchProvider(packagePath, setting);

        internal static string StorageFile(string packagePath, string parserKey, string sourceApp) =>
            Path.Combine(packagePath, "Storage", parserKey, sourceApp + ".json");
    }

    /// <summary>
    /// One entry of a package's Mounts.json.
    /// </summary>
    public class MountItem
    {
        public int FsIndex { get; set; }
        public string Key { get; set; }
        public string Path { get; set; }
        public string Root { get; set; }
    }
}

namespace AnalyzeKit.Factory.Snapshot
{
    /// <summary>
    /// One DataNotify of a finished parse, as Snapshot.json keeps it.
    /// </summary>
    public class SnapshotItem
    {
        public string Key { get; set; }
        public string SourceApp { get; set; }
        public string ModelType { get; set; }
        public List<int> Ids { get; set; } = new List<int>();
        public int Total { get; set; }
        public int TotalRecovery { get; set; }
        public string RuleFilePath { get; set; }
        public string RulePath { get; set; }
    }

    public class SnapshotFile
    {
        public const int CurrentVersion = 1;

        public int Version { get; set; } = CurrentVersion;
        public List<SnapshotItem> Items { get; set; } = new List<SnapshotItem>();
    }

    public class SnapshotNotFountException : Exception
    {
        public SnapshotNotFountException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Reads Snapshot.json when made: a missing file or another version throws there.
    /// </summary>
    public sealed class SnapshotProvider : IDisposable
    {
        private readonly SnapshotFile snapshot;

        public SnapshotProvider(string packagePath)
        {
            var file = Path.Combine(packagePath ?? string.Empty, "Snapshot.json");
            if (!File.Exists(file))
            {
                throw new SnapshotNotFountException($"Snapshot not found: {file}");
            }
            snapshot = JsonConvert.DeserializeObject<SnapshotFile>(File.ReadAllText(file)) ?? new SnapshotFile();
            if (snapshot.Version != SnapshotFile.CurrentVersion)
            {
                throw new AnalyzeKit.Version.VersionNotCompatibleException($"Snapshot version {snapshot.Version} is not supported, only {SnapshotFile.CurrentVersion}");
            }
        }

        public IEnumerable<SnapshotItem> Get() => snapshot.Items;

        public void Dispose()
        {
        }
    }
}

namespace AnalyzeKit.Version
{
    public class VersionNotCompatibleException : System.Exception
    {
        public VersionNotCompatibleException(string message) : base(message)
        {
        }
    }
}
