// Stand-in for the analysis engine process: the main service (plugins) and the mounter service
// (folder and zip sources, restore from Mounts.json).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AnalyzeKit.Factory;
using AnalyzeKit.Proto;
using AnalyzeKit.Proto.Messages;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using ICSharpCode.SharpZipLib.Zip;
using static AnalyzeKit.Proto.Messages.Log.Types;
using static AnalyzeKit.Proto.Messages.Progress.Types;

namespace AnalyzeEngine
{
    public class EngineGreeter : AnalyzeEngineGreeter.AnalyzeEngineGreeterBase
    {
        private readonly Engine engine;

        public EngineGreeter(Engine engine)
        {
            this.engine = engine;
        }

        public override Task<Empty> Test(Empty request, ServerCallContext context) => Task.FromResult(new Empty());

        public override Task<Empty> Init(InitRequest request, ServerCallContext context)
        {
            engine.Init(request);
            return Task.FromResult(new Empty());
        }

        public override Task<GetMounterPluginsResponse> GetMounterPlugins(Empty request, ServerCallContext context)
        {
            var response = new GetMounterPluginsResponse();
            response.MounterInfos.AddRange(from m in engine.Manifests
                                           where m.Kind == "Mounter"
                                           select new MounterInfo { Key = m.Key, Name = m.Name ?? "", Version = m.Version ?? "", Platform = m.Platform ?? "", Formats = m.Formats ?? "", Icon = m.IconBytes() });
            return Task.FromResult(response);
        }

        public override Task<GetParserPluginsResponse> GetParserPlugins(GetParserPluginsRequest request, ServerCallContext context)
        {
            var response = new GetParserPluginsResponse();
            foreach (var m in engine.Manifests.Where(x => x.Kind == "Parser" && (string.IsNullOrEmpty(request.Platform) || x.Platform == request.Platform)))
            {
                var info = new ParserInfo { Key = m.Key, BundleId = m.BundleId ?? "", Name = m.Name ?? "", Version = m.Version ?? "", Platform = m.Platform ?? "", RuleType = m.RuleType ?? "", Category = m.Category ?? "", Icon = m.IconBytes() };
                info.Dependencies.AddRange(m.Dependencies ?? new());
                response.ParserInfos.Add(info);
            }
            return Task.FromResult(response);
        }
    }

    public class MounterGreeter : AnalyzeMounterGreeter.AnalyzeMounterGreeterBase
    {
        private readonly Engine engine;

        public MounterGreeter(Engine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// Mounts the source as the next file system; progress and a log line go over the mounter
        /// callback streams, which are completed before the answer.
        /// </summary>
        public override async Task<RunMounterResponse> Run(RunMounterRequest request, ServerCallContext context)
        {
            engine.UsePackage(request.PackageDir);
            using var progress = engine.MounterActions.ProgressValueChange();
            using var log = engine.MounterActions.LogOutput();
            await progress.RequestStream.WriteAsync(new ValueChangeRequest { Key = request.Key, Flags = request.Path, ProgressValue = 0 });

            RunMounterResponse response;
            string message;
            try
            {
                var fsIndex = engine.NextFsIndex();
                var root = await MountAsync(request, fsIndex);
                var total = Engine.Files(root).Count;
                engine.AddMount(new MountItem { FsIndex = fsIndex, Key = request.Key, Path = request.Path, Root = root });
                message = $"{request.Path} mounted as file system {fsIndex}, {total} files";
                response = new RunMounterResponse { FsIndex = fsIndex, Total = total, Status = PluginStatus.Finished, Msg = "" };
                await log.RequestStream.WriteAsync(new LogOutputRequest { Key = request.Key, Flags = request.Path, LogType = LogType.Info, Msg = message });
            }
            catch (Exception ex)
            {
                message = ex.Message;
                response = new RunMounterResponse { FsIndex = -1, Total = 0, Status = PluginStatus.Completed, Msg = message };
                await log.RequestStream.WriteAsync(new LogOutputRequest { Key = request.Key, Flags = request.Path, LogType = LogType.Error, Msg = message });
            }
            Engine.Log($"mount {request.Key} {request.Path}: {message}");

            await progress.RequestStream.WriteAsync(new ValueChangeRequest { Key = request.Key, Flags = request.Path, ProgressValue = 100 });
            await progress.RequestStream.CompleteAsync();
            await log.RequestStream.CompleteAsync();
            await progress.ResponseAsync;
            await log.ResponseAsync;
            return response;
        }

        /// <summary>
        /// The folder served for the source: a folder as it is, a zip extracted into
        /// Mounts/{fsIndex} of the package.
        /// </summary>
        private async Task<string> MountAsync(RunMounterRequest request, int fsIndex)
        {
            var mounter = engine.Find("Mounter", request.Key) ?? throw new InvalidOperationException($"unknown mounter {request.Key}");
            if (mounter.Formats == "folder")
            {
                return Directory.Exists(request.Path) ? request.Path : throw new DirectoryNotFoundException($"no folder {request.Path}");
            }
            if (mounter.Formats != "zip")
            {
                throw new NotSupportedException($"mounter {request.Key} has unknown format {mounter.Formats}");
            }

            using var zip = new ZipFile(request.Path);
            if (zip.Cast<ZipEntry>().Any(e => e.IsCrypted))
            {
                var answer = await engine.MounterActions.GetPasswordHandleAsync(new GetPasswordHandleRequest { Key = request.Key, Flags = request.Path });
                if (answer.Password == "\0")
                {
                    throw new OperationCanceledException($"password for {request.Path} was cancelled");
                }
                zip.Password = answer.Password;
            }

            var root = Path.Combine(request.PackageDir, "Mounts", fsIndex.ToString());
            foreach (ZipEntry entry in zip)
            {
                var target = Path.Combine(root, entry.Name);
                if (!entry.IsFile)
                {
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using var input = zip.GetInputStream(entry);
                using var output = File.Create(target);
                await input.CopyToAsync(output);
            }
            Directory.CreateDirectory(root);
            return root;
        }

        public override Task<RestoreMounterResponse> Restore(RestoreMounterRequest request, ServerCallContext context)
        {
            if (!File.Exists(Engine.MountsFile(request.PackageDir)))
            {
                throw new RpcException(new Status(StatusCode.NotFound, $"no Mounts.json in {request.PackageDir}"));
            }
            engine.UsePackage(request.PackageDir);
            var response = new RestoreMounterResponse { Status = PluginStatus.Finished, Msg = "" };
            response.FsList.AddRange(from m in engine.Mounts()
                                     select new RestoreMounterResponse.Types.FileSystem { Name = Path.GetFileName(Path.TrimEndingDirectorySeparator(m.Path)), FsIndex = m.FsIndex, Total = Engine.Files(m.Root).Count });
            return Task.FromResult(response);
        }
    }
}
