/*
 * Runs a named func on the engine and returns its JSON result. Each request carries the current
 * mounted file-system indexes, the package directory and the platform name, all read from the
 * shared EngineContext at call time.
 */
using AnalyzeKit.Proto;
using AnalyzeUI.Engine.Models;
using Grpc.Core;
using System.Threading.Tasks;

namespace AnalyzeUI.Engine.Funcs
{
    public class EngineFuncFuncs
    {
        private readonly EngineContext context;
        private readonly AnalyzeFuncGreeter.AnalyzeFuncGreeterClient funcGreeter;
        public EngineFuncFuncs(EngineContext context, Channel channel)
        {
            this.context = context;
            funcGreeter = new AnalyzeFuncGreeter.AnalyzeFuncGreeterClient(channel);
        }

        /// <summary>
        /// paramsJson is passed on unchanged, and ReturnJson comes back as the engine sent it.
        /// </summary>
        public async Task<string> RunAsync(string key, string flags, string paramsJson)
        {
            RunFuncRequest request = new RunFuncRequest()
            {
                Key = key,
                Flags = flags,
                ParamsJson = paramsJson,
                Options = new SetFuncOptions()
                {
                    FsIndexes = { context.MountContext.GetFsIndexes() },
                    PackageDir = context.PackagePath,
                    Platform = context.Platform.ToString()
                }
            };

            var response = await funcGreeter.RunAsync(request);
            return response.ReturnJson;
        }
    }
}
