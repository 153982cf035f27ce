// Stand-in for the analysis engine process: the file-system, resource and function services over
// the mounted folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using AnalyzeKit.Proto;
using AnalyzeKit.Proto.Messages;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static AnalyzeKit.Proto.Messages.Log.Types;

namespace AnalyzeEngine
{
    public class FileSystemGreeter : AnalyzeFileSystemGreeter.AnalyzeFileSystemGreeterBase
    {
        private readonly Engine engine;

        public FileSystemGreeter(Engine engine)
        {
            this.engine = engine;
        }

        public override Task<GetChildNodesResponse> GetChildNodes(GetChildNodesRequest request, ServerCallContext context)
        {
            var mount = engine.RequireMount(request.FsIndex);
            var folder = Engine.ToLocalPath(mount, request.AbsolutePath);
            var response = new GetChildNodesResponse();
            if (Directory.Exists(folder))
            {
                response.Nodes.AddRange(Directory.GetFileSystemEntries(folder).OrderBy(x => x, StringComparer.Ordinal)
                    .Select(x => Engine.ToNode(request.FsIndex, mount.Root, x)));
            }
            return Task.FromResult(response);
        }

        /// <summary>
        /// A path that does not exist gives no node.
        /// </summary>
        public override Task<GetNodeResponse> GetNode(GetNodeRequest request, ServerCallContext context)
        {
            var mount = engine.RequireMount(request.FsIndex);
            var path = Engine.ToLocalPath(mount, request.AbsolutePath);
            var exists = File.Exists(path) || Directory.Exists(path);
            return Task.FromResult(new GetNodeResponse { Node = exists ? Engine.ToNode(request.FsIndex, mount.Root, path) : null });
        }

        /// <summary>
        /// The hash of the source file, or of all files' bytes in ordinal path order for a folder.
        /// </summary>
        public override Task<GetFileSystemHashResponse> GetFileSystemHash(GetFileSystemHashRequest request, ServerCallContext context)
        {
            var mount = engine.RequireMount(request.FsIndex);
            var files = File.Exists(mount.Path) ? new List<string> { mount.Path } : Engine.Files(mount.Root);
            var (md5, sha256) = Hash(files, request.MD5, request.SHA256);
            return Task.FromResult(new GetFileSystemHashResponse { MD5 = md5, SHA256 = sha256 });
        }

        public override Task<GetNodeHashResponse> GetNodeHash(GetNodeHashRequest request, ServerCallContext context)
        {
            var path = Engine.ToLocalPath(engine.RequireMount(request.FsIndex), request.AbsolutePath);
            var (md5, sha256) = Hash(new List<string> { path }, request.MD5, request.SHA256);
            return Task.FromResult(new GetNodeHashResponse { MD5 = md5, SHA256 = sha256 });
        }

        public override Task<Empty> Export(ExportRequest request, ServerCallContext context)
        {
            var mount = engine.RequireMount(request.FsIndex);
            Engine.Copy(Engine.ToLocalPath(mount, request.AbsolutePath), Path.Combine(engine.PackageDir, "Export", request.FsIndex.ToString(), request.AbsolutePath.TrimStart('/')));
            return Task.FromResult(new Empty());
        }

        public override Task<Empty> ExportToTarget(ExportToTargetRequest request, ServerCallContext context)
        {
            Engine.Copy(Engine.ToLocalPath(engine.RequireMount(request.FsIndex), request.AbsolutePath), request.TargetPath);
            return Task.FromResult(new Empty());
        }

        /// <summary>
        /// Lowercase hex of the files' bytes taken in order; a hash not asked for is empty.
        /// </summary>
        private static (string, string) Hash(List<string> files, bool md5, bool sha256)
        {
            using var md5Hash = IncrementalHash.CreateHash(HashAlgorithmName.MD5);
            using var sha256Hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            foreach (var file in files)
            {
                var bytes = File.ReadAllBytes(file);
                if (md5) md5Hash.AppendData(bytes);
                if (sha256) sha256Hash.AppendData(bytes);
            }
            return (md5 ? Convert.ToHexString(md5Hash.GetHashAndReset()).ToLowerInvariant() : string.Empty,
                    sha256 ? Convert.ToHexString(sha256Hash.GetHashAndReset()).ToLowerInvariant() : string.Empty);
        }
    }

    public class ResourceGreeter : AnalyzeResourceGreeter.AnalyzeResourceGreeterBase
    {
        private static readonly Dictionary<string, string[]> extensions = new Dictionary<string, string[]>
        {
            ["Image"] = new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".heic" },
            ["Video"] = new[] { ".mp4", ".mov", ".avi", ".mkv", ".3gp" },
            ["Audio"] = new[] { ".mp3", ".m4a", ".aac", ".amr", ".wav", ".ogg", ".opus" },
            ["Document"] = new[] { ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".txt" },
        };

        private readonly Engine engine;

        public ResourceGreeter(Engine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// The mounted files of that kind with their file-system index and path.
        /// </summary>
        private List<(int FsIndex, string FsPath, string LocalPath)> Find(string key)
        {
            if (key == null || !extensions.TryGetValue(key, out var kinds))
            {
                throw new RpcException(new Status(StatusCode.InvalidArgument, $"unknown resource {key}"));
            }
            return (from mount in engine.Mounts()
                    from file in Engine.Files(mount.Root)
                    where kinds.Contains(Path.GetExtension(file).ToLowerInvariant())
                    select (mount.FsIndex, Engine.ToFsPath(mount.Root, file), file)).ToList();
        }

        public override Task<ResourceGetCountResponse> GetCount(ResourceGetCountRequest request, ServerCallContext context) =>
            Task.FromResult(new ResourceGetCountResponse { Count = Find(request.Key).Count });

        public override Task<Empty> Export(ResourceExportRequest request, ServerCallContext context) => ExportAsync(request.Key, request.TargetDir);

        public override Task<Empty> ExportToLocal(ResourceExportToLocalRequest request, ServerCallContext context) =>
            ExportAsync(request.Key, Path.Combine(engine.PackageDir, "Resources", request.Key));

        /// <summary>
        /// Copies each file to targetDir/{fsIndex}{path}, sending Value/MaxValue per file on a
        /// stream that is completed before the answer.
        /// </summary>
        private async Task<Empty> ExportAsync(string key, string targetDir)
        {
            var files = Find(key);
            using var progress = engine.ResourceActions.ExportProgressChange();
            for (var i = 0; i < files.Count; i++)
            {
                Engine.Copy(files[i].LocalPath, Path.Combine(targetDir, files[i].FsIndex.ToString(), files[i].FsPath.TrimStart('/')));
                await progress.RequestStream.WriteAsync(new ResourceExportProgressChangeRequest { Value = i + 1, MaxValue = files.Count });
            }
            await progress.RequestStream.CompleteAsync();
            await progress.ResponseAsync;
            return new Empty();
        }
    }

    public class FuncGreeter : AnalyzeFuncGreeter.AnalyzeFuncGreeterBase
    {
        private readonly Engine engine;

        public FuncGreeter(Engine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// FindFiles: the files matching ParamsJson's Pattern in Options.FsIndexes as a JSON array
        /// of { FsIndex, Path }, with progress and a log line on the function callbacks.
        /// </summary>
        public override async Task<RunFuncResponse> Run(RunFuncRequest request, ServerCallContext context)
        {
            if (request.Key != "FindFiles")
            {
                throw new RpcException(new Status(StatusCode.NotFound, $"unknown function {request.Key}"));
            }
            var pattern = (string)JObject.Parse(string.IsNullOrEmpty(request.ParamsJson) ? "{}" : request.ParamsJson)["Pattern"] ?? "*";
            var indexes = request.Options?.FsIndexes.ToList() ?? new List<int>();
            var found = new JArray();
            using var progress = engine.FuncActions.ProgressValueChange();
            using var log = engine.FuncActions.LogOutput();
            for (var i = 0; i < indexes.Count; i++)
            {
                var mount = engine.Mount(indexes[i]);
                if (mount != null && Directory.Exists(mount.Root))
                {
                    foreach (var file in Directory.GetFiles(mount.Root, pattern, SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
                    {
                        found.Add(new JObject { ["FsIndex"] = mount.FsIndex, ["Path"] = Engine.ToFsPath(mount.Root, file) });
                    }
                }
                await progress.RequestStream.WriteAsync(new Progress.Types.ValueChangeRequest { Key = request.Key, Flags = request.Flags, ProgressValue = (i + 1) * 100.0 / indexes.Count });
            }
            await log.RequestStream.WriteAsync(new Log.Types.LogOutputRequest { Key = request.Key, Flags = request.Flags, LogType = LogType.Info, Msg = $"{found.Count} files match {pattern}" });
            await progress.RequestStream.CompleteAsync();
            await log.RequestStream.CompleteAsync();
            await Task.WhenAll(progress.ResponseAsync, log.ResponseAsync);
            return new RunFuncResponse { ReturnJson = found.ToString(Formatting.None) };
        }
    }
}
