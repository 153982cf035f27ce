/*
 * Builds the client side of the engine link: one gRPC channel to the engine's port, shared by six
 * client wrappers. MainFuncs is given the callback server's port, so an EngineCallbacks must
 * already exist before this is built. ExitAsync closes only the channel; the callback server is
 * stopped on its own.
 */
using AnalyzeUI.Engine.Callbacks;
using AnalyzeUI.Engine.Models;
using Grpc.Core;
using System.Threading.Tasks;

namespace AnalyzeUI.Engine.Funcs
{
    public class EngineFuncs
    {
        private readonly EngineContext engineContext;
        private readonly EngineCallbacks callbacks;
        private readonly EngineOptions options;

        private readonly Channel channel;

        public EngineMainFuncs MainFuncs { get; }
        public EngineMounterFuncs MounterFuncs { get; }
        public EngineParserFuncs ParserFuncs { get; }
        public EngineFileSystemFuncs FileSystemFuncs { get; }
        public EngineResourceFuncs ResourceFuncs { get; }
        public EngineFuncFuncs FuncFuncs { get; }

        public EngineFuncs(EngineContext engineContext, EngineCallbacks callbacks, EngineOptions options, int port)
        {
            this.engineContext = engineContext;
            this.callbacks = callbacks;
            this.options = options;
            // Both message-size limits are raised to int.MaxValue, so large replies such as big
            // node lists or hash results are not rejected by gRPC's default receive limit.
            this.channel = new Channel("127.0.0.1", port, ChannelCredentials.Insecure, new ChannelOption[]
            {
                new ChannelOption("grpc.max_receive_message_length", int.MaxValue),
                new ChannelOption("grpc.max_send_message_length", int.MaxValue)
            });

            MainFuncs = new EngineMainFuncs(this.channel, options, callbacks.Port);
            MounterFuncs = new EngineMounterFuncs(engineContext, this.channel);
            ParserFuncs = new EngineParserFuncs(engineContext, this.channel);
            FileSystemFuncs = new EngineFileSystemFuncs(this.channel);
            ResourceFuncs = new EngineResourceFuncs(engineContext, this.channel);
            FuncFuncs = new EngineFuncFuncs(engineContext, this.channel);
        }

        /// <summary>
        /// Shuts down the shared channel, after which calls through any wrapper fail.
        /// </summary>
        public Task ExitAsync()
        {
            return channel.ShutdownAsync();
        }
    }
}
