// Stand-in for the analysis engine process: the state the services share (plugin manifests,
// mounted file systems, the package in use and the channel to the library's callbacks).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AnalyzeKit.Factory;
using AnalyzeKit.Proto;
using AnalyzeKit.Proto.Messages;
using Google.Protobuf;
using Grpc.Core;
using Newtonsoft.Json;

namespace AnalyzeEngine
{
    public class TableManifest
    {
        public string Type { get; set; }
        public string RulePath { get; set; }
        public string File { get; set; }
    }

    /// <summary>
    /// One *.json in a plugins folder.
    /// </summary>
    public class Manifest
    {
        public string Kind { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Platform { get; set; }
        public string Formats { get; set; }
        public string Category { get; set; }
        public string BundleId { get; set; }
        public string RuleType { get; set; }
        public List<string> Dependencies { get; set; } = new List<string>();
        public string Icon { get; set; }
        public string RuleFile { get; set; }
        public List<TableManifest> Tables { get; set; } = new List<TableManifest>();

        [JsonIgnore]
        public string Folder { get; set; }

        public ByteString IconBytes() => string.IsNullOrEmpty(Icon) || !File.Exists(Path.Combine(Folder, Icon))
            ? ByteString.Empty
            : ByteString.CopyFrom(File.ReadAllBytes(Path.Combine(Folder, Icon)));
    }

    public class Engine
    {
        private readonly object sync = new object();
        private Dictionary<int, MountItem> mounts = new Dictionary<int, MountItem>();
        private int nextFsIndex;

        public List<string> PluginDirs { get; private set; } = new List<string>();
        public List<Manifest> Manifests { get; private set; } = new List<Manifest>();
        public string PackageDir { get; private set; }

        public AnalyzeMounterActionsGreeter.AnalyzeMounterActionsGreeterClient MounterActions { get; private set; }
        public AnalyzeParserActionsGreeter.AnalyzeParserActionsGreeterClient ParserActions { get; private set; }
        public AnalyzeFuncActionsGreeter.AnalyzeFuncActionsGreeterClient FuncActions { get; private set; }
        public AnalyzeResourceActionsGreeter.AnalyzeResourceActionsGreeterClient ResourceActions { get; private set; }

        /// <summary>
        /// Reads date-like strings as they are written.
        /// </summary>
        public static readonly JsonSerializerSettings KeepStrings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static void Log(string message) => Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [AnalyzeEngine] {message}");

        /// <summary>
        /// Opens the callback channel and reads every manifest directly in the plugins folders.
        /// </summary>
        public void Init(InitRequest request)
        {
            var channel = new Channel(request.ClientHost, request.ClientPort, ChannelCredentials.Insecure);
            MounterActions = new AnalyzeMounterActionsGreeter.AnalyzeMounterActionsGreeterClient(channel);
            ParserActions = new AnalyzeParserActionsGreeter.AnalyzeParserActionsGreeterClient(channel);
            FuncActions = new AnalyzeFuncActionsGreeter.AnalyzeFuncActionsGreeterClient(channel);
            ResourceActions = new AnalyzeResourceActionsGreeter.AnalyzeResourceActionsGreeterClient(channel);

            PluginDirs = request.Setting?.PluginsDirs.ToList() ?? new List<string>();
            Manifests = (from dir in PluginDirs
                         where Directory.Exists(dir)
                         from file in Directory.GetFiles(dir, "*.json").OrderBy(x => x, StringComparer.Ordinal)
                         let manifest = JsonConvert.DeserializeObject<Manifest>(File.ReadAllText(file))
                         where manifest?.Key != null
                         select WithFolder(manifest, dir)).ToList();
            Log($"init: {Manifests.Count} plugins, callbacks at {request.ClientHost}:{request.ClientPort}");
        }

        private static Manifest WithFolder(Manifest manifest, string folder)
        {
            manifest.Folder = folder;
            return manifest;
        }

        public Manifest Find(string kind, string key) => Manifests.FirstOrDefault(x => x.Kind == kind && x.Key == key);

        /// <summary>
        /// Makes packageDir the package in use, with the mounts its Mounts.json lists.
        /// </summary>
        public void UsePackage(string packageDir)
        {
            lock (sync)
            {
                if (PackageDir == packageDir) return;
                PackageDir = packageDir;
                var file = MountsFile(packageDir);
                mounts = File.Exists(file)
                    ? JsonConvert.DeserializeObject<List<MountItem>>(File.ReadAllText(file)).ToDictionary(x => x.FsIndex)
                    : new Dictionary<int, MountItem>();
                nextFsIndex = mounts.Count == 0 ? 0 : mounts.Keys.Max() + 1;
            }
        }

        public static string MountsFile(string packageDir) => Path.Combine(packageDir, "Mounts.json");

        /// <summary>
        /// Reserves the next index, so mounts that run at once each get their own.
        /// </summary>
        public int NextFsIndex()
        {
            lock (sync) return nextFsIndex++;
        }

        public void AddMount(MountItem item)
        {
            lock (sync)
            {
                mounts[item.FsIndex] = item;
                Directory.CreateDirectory(PackageDir);
                File.WriteAllText(MountsFile(PackageDir), JsonConvert.SerializeObject(mounts.Values.OrderBy(x => x.FsIndex), Formatting.Indented));
            }
        }

        public List<MountItem> Mounts()
        {
            lock (sync) return mounts.Values.OrderBy(x => x.FsIndex).ToList();
        }

        public MountItem Mount(int fsIndex)
        {
            lock (sync) return mounts.TryGetValue(fsIndex, out var item) ? item : null;
        }

        public MountItem RequireMount(int fsIndex) =>
            Mount(fsIndex) ?? throw new RpcException(new Status(StatusCode.NotFound, $"no file system {fsIndex}"));

        /// <summary>
        /// The files under root in ordinal order of their path.
        /// </summary>
        public static List<string> Files(string root) => Directory.Exists(root)
            ? Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal).ToList()
            : new List<string>();

        /// <summary>
        /// The file-system path ("/a/b.txt") of a file under root.
        /// </summary>
        public static string ToFsPath(string root, string localPath)
        {
            var relative = Path.GetRelativePath(root, localPath);
            return relative == "." ? "/" : "/" + relative.Replace('\\', '/');
        }

        public static string ToLocalPath(MountItem mount, string fsPath) =>
            Path.GetFullPath(Path.Combine(mount.Root, (fsPath ?? string.Empty).TrimStart('/', '\\')));

        public static Node ToNode(int fsIndex, string root, string localPath)
        {
            var isFile = File.Exists(localPath);
            var info = isFile ? (FileSystemInfo)new FileInfo(localPath) : new DirectoryInfo(localPath);
            return new Node
            {
                FsIndex = fsIndex,
                Name = info.Name,
                Type = isFile ? NodeType.File : NodeType.Directory,
                Size = isFile ? ((FileInfo)info).Length : 0,
                AbsolutePath = ToFsPath(root, localPath),
                LocalPath = localPath,
                CreationTime = info.CreationTime.Ticks,
                ModifiedTime = info.LastWriteTime.Ticks,
                SnapshotStatus = isFile ? NodeSnapshotStatus.Cached : NodeSnapshotStatus.NotSnapshot
            };
        }

        /// <summary>
        /// Copies a file or a folder, creating the target's folder.
        /// </summary>
        public static void Copy(string source, string target)
        {
            if (Directory.Exists(source))
            {
                // A folder is copied with its tree.
                Files(source).ForEach(file => Copy(file, Path.Combine(target, Path.GetRelativePath(source, file))));
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target, true);
        }
    }
}
