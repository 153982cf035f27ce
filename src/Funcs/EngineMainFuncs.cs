/*
 * Covers engine-wide calls: a reachability probe, initialisation and plugin discovery. InitAsync
 * tells the engine the loopback host and callback port to call back on, along with the data
 * directory and plugin folders. So it has to run after the callback server is up, and before the
 * engine is asked for anything that triggers callbacks. Parser plugins come back sorted, with
 * their dependencies linked as object references.
 */
using AnalyzeKit.Proto;
using AnalyzeKit.Proto.Messages;
using AnalyzeUI.Engine.Models;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static AnalyzeKit.Proto.AnalyzeEngineGreeter;

namespace AnalyzeUI.Engine.Funcs
{
    public class EngineMainFuncs
    {
        private readonly EngineOptions options;
        private readonly int port;
        private readonly AnalyzeEngineGreeterClient greeter;
        public EngineMainFuncs(Channel channel, EngineOptions options, int port)
        {
            this.options = options;
            this.port = port;
            greeter = new AnalyzeEngineGreeterClient(channel);
        }

        /// <summary>
        /// Any exception, whatever its cause, counts as unreachable and gives false.
        /// </summary>
        public async Task<bool> TestAsync()
        {
            try
            {
                await greeter.TestAsync(new Empty());
            }
            catch
            {
                return false;
            }

            return true;
        }

        public async Task InitAsync()
        {
            // The callback port is the one stored at construction, taken from
            // EngineCallbacks.Port.
            await greeter.InitAsync(new InitRequest()
            {
                ClientHost = "127.0.0.1",
                ClientPort = port,
                Setting = new Setting()
                {
                    AppDataDir = options.DataPath,
                    PluginsDirs =
                    {
                        options.PluginPaths
                    }
                }
            });
        }

        internal async Task<List<EngineMounterPlugin>> GetMounterPluginsAsync()
        {
            var response = await greeter.GetMounterPluginsAsync(new Empty()).ResponseAsync.ConfigureAwait(false);
            return (from a in response.MounterInfos select new EngineMounterPlugin(a)).ToList();
        }

        /// <summary>
        /// An empty Platform string is sent, so the request names no platform.
        /// </summary>
        internal async Task<List<EngineParserPlugin>> GetParserPluginsAsync()
        {
            var response = await greeter.GetParserPluginsAsync(new GetParserPluginsRequest() { Platform = string.Empty }).ResponseAsync.ConfigureAwait(false);
            // Plugins are sorted by Priority, then by Name.
            var engineParserPlugins = (from a in response.ParserInfos
                                       select new EngineParserPlugin(a) into plugin
                                       orderby plugin.Priority, plugin.Name
                                       select plugin).ToList();

            // Dependency keys are resolved against the loaded list. A key with no plugin is
            // ignored, a plugin never lists itself, and the links follow the sorted order rather
            // than the declared order. For duplicate keys, only the first match gets links.
            foreach (var parserInfo in from x in response.ParserInfos where x.Dependencies.Count > 0 select x)
            {
                var model = engineParserPlugins.FirstOrDefault(x => x.Key == parserInfo.Key);
                model?.Dependencies.AddRange(from x in engineParserPlugins where x != model && parserInfo.Dependencies.Contains(x.Key) select x);
            }

            return engineParserPlugins;
        }
    }
}
