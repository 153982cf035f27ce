/*
 * Wraps the engine's resource service: it counts resources by key and exports them to a folder or
 * to local storage. Only ExportToLocalAsync notifies the ResourceContext when it finishes.
 */
using AnalyzeKit.Proto;
using AnalyzeUI.Engine.Models;
using Grpc.Core;
using System.Threading.Tasks;

namespace AnalyzeUI.Engine.Funcs
{
    public class EngineResourceFuncs
    {
        private readonly EngineContext engineContext;
        private readonly AnalyzeResourceGreeter.AnalyzeResourceGreeterClient resourceGreeter;
        public EngineResourceFuncs(EngineContext engineContext, Channel channel)
        {
            this.engineContext = engineContext;
            resourceGreeter = new AnalyzeResourceGreeter.AnalyzeResourceGreeterClient(channel);
        }

        public async Task<int> GetCountAsync(string key)
        {
            var request = new ResourceGetCountRequest() { Key = key };
            var response = await resourceGreeter.GetCountAsync(request);
            return response.Count;
        }

        /// <summary>
        /// Returns the RPC task directly, and no completion event is raised.
        /// </summary>
        public Task ExportAsync(string key, string targetDir)
        {
            var request = new ResourceExportRequest()
            {
                Key = key,
                TargetDir = targetDir
            };
            return resourceGreeter.ExportAsync(request).ResponseAsync;
        }

        /// <summary>
        /// OnExportCompleted runs only after the RPC succeeds and only when a context exists. If
        /// the call throws, no notification is sent.
        /// </summary>
        public async Task ExportToLocalAsync(string key)
        {
            var request = new ResourceExportToLocalRequest()
            {
                Key = key
            };
            await resourceGreeter.ExportToLocalAsync(request).ResponseAsync.ConfigureAwait(false);
            engineContext?.ResourceContext.OnExportCompleted();
        }
    }
}
