/*
 * Drives mounting on the engine and reports each step to engineContext.MountContext. RunAsync
 * mounts one source: it signals OnMounting, sends the request, records the returned file-system
 * index, then signals OnMounted. RestoreAsync reloads previously mounted file systems from the
 * package directory under a fixed key. Neither method throws to the caller, because failures are
 * logged and reported through the context instead.
 */
using AnalyzeKit.Proto;
using AnalyzeKit.Proto.Messages;
using AnalyzeUI.Engine.Models;
using Grpc.Core;
using LUE.IO;
using Log = LUE.Logging.Log;
using System;
using System.Threading.Tasks;

namespace AnalyzeUI.Engine.Funcs
{
    public class EngineMounterFuncs
    {
        private readonly EngineContext engineContext;
        private readonly AnalyzeMounterGreeter.AnalyzeMounterGreeterClient greeter;
        public EngineMounterFuncs(EngineContext engineContext, Channel channel)
        {
            this.engineContext = engineContext;
            greeter = new AnalyzeMounterGreeter.AnalyzeMounterGreeterClient(channel);
        }

        public async Task RunAsync(EngineMountData mountData)
        {
            var path = mountData.Path;
            try
            {
                var request = new RunMounterRequest()
                {
                    PackageDir = engineContext.PackagePath,
                    Key = mountData.MounterKey,
                    Path = path
                };
                // Listeners learn that mounting started before the directory is touched or the RPC
                // is sent.
                engineContext.MountContext.OnMounting(mountData.MounterKey, mountData.Path);
                // CreateFolder is called on the package path before the request is sent.
                request.PackageDir.CreateFolder();
                var response = await greeter.RunAsync(request).ResponseAsync.ConfigureAwait(false);

                // The index is recorded before OnMounted fires, so handlers of that event already
                // see it in GetFsIndexes.
                engineContext.MountContext.SetFsIndex(mountData.MounterKey, path, response.FsIndex);
                engineContext.MountContext.OnMounted(mountData.MounterKey, path, response.FsIndex, response.Total, response.Status == Progress.Types.PluginStatus.Completed, response.Msg);
            }
            catch (Exception ex)
            {
                // On failure the mount is still reported as finished, with fs index and total set
                // to -1 and the exception text as the message, so the UI does not wait forever.
                engineContext.MountContext.OnMounted(mountData.MounterKey, path, -1, -1, true, ex.Message);
                Log.Error("EngineMounterFuncs.RunAsync", ex);
            }
        }

        public async Task RestoreAsync()
        {
            try
            {
                var request = new RestoreMounterRequest()
                {
                    PackageDir = engineContext.PackagePath
                };
                var response = await greeter.RestoreAsync(request).ResponseAsync.ConfigureAwait(false);

                foreach (var item in response.FsList)
                {
                    // Each restored file system is recorded under the fixed key "Snapshot@" with
                    // its name as the path. The response-wide status and message are reported for
                    // every item.
                    engineContext.MountContext.SetFsIndex("Snapshot@", item.Name, item.FsIndex);
                    engineContext.MountContext.OnMounted("Snapshot@", item.Name, item.FsIndex, item.Total, response.Status == Progress.Types.PluginStatus.Completed, response.Msg);
                }
            }
            catch (Exception ex)
            {
                Log.Error("EngineMounterFuncs.RestoreAsync", ex);
            }

            // OnRestored is reached once the restore has ended, on success and on failure.
            engineContext.MountContext.OnRestored();
        }
    }
}
