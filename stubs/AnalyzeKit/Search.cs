// Replacement of AnalyzeKit's search over a package: the stored records listed in Snapshot.json
// and the files of the Mounts.json roots.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AnalyzeKit.Factory.Snapshot;
using AnalyzeKit.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AnalyzeKit.Factory.Search
{
    public class SearchParams
    {
        /// <summary>
        /// Parser keys to search; empty searches all.
        /// </summary>
        public List<string> Keys { get; set; } = new List<string>();
    }

    public class SearchAppItem
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public byte[] Icon { get; set; }
    }

    public class SearchInfo
    {
        public List<SearchAppItem> AppList { get; } = new List<SearchAppItem>();
    }

    public class SearchFileSystemNode
    {
        public int FsIndex { get; set; }
        public string Name { get; set; }
        public string AbsolutePath { get; set; }
        public string LocalPath { get; set; }
    }

    /// <summary>
    /// Reads nothing until one of its calls is made.
    /// </summary>
    public class SearchProvider
    {
        private readonly string packagePath;
        private readonly StorageSetting setting;

        public SearchProvider(string packagePath, StorageSetting setting)
        {
            this.packagePath = packagePath;
            this.setting = setting;
        }

        /// <summary>
        /// One item per stored source app; null when the package has no storage.
        /// </summary>
        public SearchInfo Init()
        {
            var storage = Path.Combine(packagePath, "Storage");
            if (!Directory.Exists(storage))
            {
                return null;
            }
            var info = new SearchInfo();
            foreach (var folder in Directory.GetDirectories(storage).OrderBy(x => x, StringComparer.Ordinal))
            {
                foreach (var file in Directory.GetFiles(folder, "*.json").OrderBy(x => x, StringComparer.Ordinal))
                {
                    var icon = (string)JObject.Parse(File.ReadAllText(file))["UserData"]?["Icon"];
                    info.AppList.Add(new SearchAppItem
                    {
                        Key = Path.GetFileName(folder),
                        Name = Path.GetFileNameWithoutExtension(file),
                        Icon = string.IsNullOrEmpty(icon) ? null : Convert.FromBase64String(icon)
                    });
                }
            }
            return info;
        }

        /// <summary>
        /// Per Snapshot.json item of the searched keys, the ids of its records with the keyword in
        /// a text column; items with none are left out.
        /// </summary>
        public IEnumerable<SnapshotItem> SearchOfSnapshot(string keyword, SearchParams searchParams)
        {
            var file = Path.Combine(packagePath, "Snapshot.json");
            if (!File.Exists(file))
            {
                yield break;
            }
            var snapshot = JsonConvert.DeserializeObject<SnapshotFile>(File.ReadAllText(file));
            foreach (var item in snapshot.Items.Where(x => IsSearched(searchParams, x.Key)))
            {
                var table = AnalyzeKitFactory.CreateStorageProvider(packagePath, item.Key, item.SourceApp, setting).GetTableProvider(item.ModelType);
                var hits = (from record in table?.Get(item.Ids) ?? Enumerable.Empty<Dictionary<string, object>>()
                            where record.Values.OfType<string>().Any(v => v.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                            select record).ToList();
                if (hits.Count > 0)
                {
                    yield return new SnapshotItem
                    {
                        Key = item.Key,
                        SourceApp = item.SourceApp,
                        ModelType = item.ModelType,
                        Ids = hits.Select(x => (int)x["Id"]).ToList(),
                        Total = hits.Count,
                        TotalRecovery = hits.Count(x => x.TryGetValue("Deleted", out var deleted) && deleted is true),
                        RuleFilePath = item.RuleFilePath,
                        RulePath = item.RulePath
                    };
                }
            }
        }

        /// <summary>
        /// The files of the mounted roots whose name has the keyword, paths starting with "/".
        /// </summary>
        public IEnumerable<SearchFileSystemNode> SearchOfFileSystem(string keyword, SearchParams searchParams)
        {
            var file = Path.Combine(packagePath, "Mounts.json");
            if (!File.Exists(file))
            {
                yield break;
            }
            foreach (var mount in JsonConvert.DeserializeObject<List<MountItem>>(File.ReadAllText(file)))
            {
                if (!Directory.Exists(mount.Root))
                {
                    continue;
                }
                foreach (var path in Directory.EnumerateFiles(mount.Root, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
                {
                    var name = Path.GetFileName(path);
                    if (name.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                    {
                        yield return new SearchFileSystemNode
                        {
                            FsIndex = mount.FsIndex,
                            Name = name,
                            AbsolutePath = "/" + Path.GetRelativePath(mount.Root, path).Replace('\\', '/'),
                            LocalPath = path
                        };
                    }
                }
            }
        }

        private static bool IsSearched(SearchParams searchParams, string key) =>
            searchParams?.Keys == null || searchParams.Keys.Count == 0 || searchParams.Keys.Contains(key);
    }
}
