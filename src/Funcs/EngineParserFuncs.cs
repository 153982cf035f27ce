/*
 * Starts parsers on the engine and waits for the analysis to end. Each key is first registered
 * with AnalyzeContext, then a single request carries all keys plus options read from the shared
 * EngineContext. StopAsync asks the engine to stop the running parsers.
 */
using AnalyzeKit.Proto;
using AnalyzeUI.Engine.Models;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using System;
using System.Threading.Tasks;

namespace AnalyzeUI.Engine.Funcs
{
    public class EngineParserFuncs
    {
        private readonly EngineContext engineContext;
        private readonly AnalyzeParserGreeter.AnalyzeParserGreeterClient parserGreeter;
        public EngineParserFuncs(EngineContext engineContext, Channel channel)
        {
            this.engineContext = engineContext;
            parserGreeter = new AnalyzeParserGreeter.AnalyzeParserGreeterClient(channel);
        }

        public async Task RunAsync(string[] keys)
        {
            // Every parser is created in the analysis context before the engine can report on it.
            // A null array throws here, before any RPC is sent.
            foreach (var key in keys)
            {
                engineContext.AnalyzeContext.OnParserCreate(key);
            }
            var request = new RunParsersRequest()
            {
                Options = new SetParserOptions()
                {
                    FsIndexes = { engineContext.MountContext.GetFsIndexes() },
                    PackageDir = engineContext.PackagePath,
                    Recovery = engineContext.Recovery,
                    DeepRecovery = engineContext.DeepRecovery,
                    Deduplication = engineContext.DataDeduplication,
                    ExtractType = engineContext.ExtractType,
                    Platform = engineContext.Platform.ToString()
                },
                Keys =
                {
                    keys
                }
            };
            // The RPC returning does not mean parsing is done: completion is awaited separately
            // through AnalyzeContext.WaitAsync.
            await parserGreeter.RunAsync(request).ResponseAsync.ConfigureAwait(false);
            await engineContext.AnalyzeContext.WaitAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the response task without awaiting it, so RPC errors surface to whoever awaits
        /// it.
        /// </summary>
        public Task StopAsync()
        {
            var request = new StopParsersRequest();
            return parserGreeter.StopAsync(request).ResponseAsync;
        }
    }
}
