/*
 * Loads the available mounter and parser plugin lists by starting a short-lived engine client,
 * querying its main functions and exiting the client again. The constructor starts this load in
 * the background, and a one-slot semaphore makes concurrent calls run one after another, with
 * later calls returning early once both lists are filled. Parsers are split into two disjoint
 * lists by a name prefix. CreateClient is the virtual factory for engine clients.
 */
using AnalyzeUI.Engine.Impls;
using AnalyzeUI.Engine.Interfaces;
using AnalyzeUI.Engine.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AnalyzeUI.Engine.Services
{
    public class EngineService
    {
        private readonly EngineOptions options;
        /// <summary>
        /// One permit lets only one plugin load run at a time.
        /// </summary>
        private readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        public EngineService(EngineOptions options)
        {
            this.options = options;
            // The load is not awaited, so the plugin lists stay null until it completes; callers
            // can await WaitingPluginLoadAsync to wait for it.
            Task.Run(WaitingPluginLoadAsync);
        }

        public IReadOnlyList<EngineMounterPlugin> MounterPlugins { get; private set; }
        public IReadOnlyList<EngineParserPlugin> ParserPlugins { get; private set; }
        public IReadOnlyList<EngineParserPlugin> DataFileParserPlugins { get; private set; }
        public async Task WaitingPluginLoadAsync()
        {
            await semaphoreSlim.WaitAsync().ConfigureAwait(false);
            try
            {
                // Both lists must be non-empty to skip reloading; otherwise a new client is
                // started and the query is repeated.
                if (MounterPlugins?.Count > 0 && ParserPlugins?.Count > 0) return;
                var client = CreateClient();
                try
                {
                    await client.StartAsync().ConfigureAwait(false);
                    // If the client did not come up, the lists stay null; the finally still exits it.
                    if (client.Funcs == null) return;
                    var main = client.Funcs.MainFuncs;
                    MounterPlugins = await main.GetMounterPluginsAsync().ConfigureAwait(false);
                    var parsers = await main.GetParserPluginsAsync().ConfigureAwait(false);
                    // Names starting with the ordinal prefix "数据文件" go only to
                    // DataFileParserPlugins, and every other parser goes to ParserPlugins.
                    ParserPlugins = parsers.Where(x =>
                    {
                        if (x.Name.StartsWith("数据文件", StringComparison.Ordinal)) return false;
                        return true;
                    }).ToList();

                    DataFileParserPlugins = parsers.Where(x =>
                    {
                        if (x.Name.StartsWith("数据文件", StringComparison.Ordinal))
                            return true;
                        return false;
                    }).ToList();
                }
                finally
                {
                    // Runs on every path, including exceptions and the early return, so the
                    // temporary client is always asked to exit.
                    await client.ExitAsync().ConfigureAwait(false);
                }
            }
            finally
            {
                semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Called without a context when only listing plugins.
        /// </summary>
        public virtual IEngineClient CreateClient(EngineContext context = null)
            => new EngineClientProcess(context, options);
    }
}
