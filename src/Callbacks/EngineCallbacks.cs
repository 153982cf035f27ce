/*
 * Runs a gRPC server on the loopback address at the given port, through which the analysis engine
 * calls back into this process. Four services are bound, each wrapping the same EngineContext; the
 * func and mounter callback classes defined here forward streamed progress and log messages, and
 * the mounter one also answers password requests. The server starts inside the constructor, so
 * callbacks can arrive as soon as the object exists. Port is read by the client side so it can
 * tell the engine where to call back, and ExitAsync stops the server.
 */
using AnalyzeKit.Proto;
using AnalyzeKit.Proto.Messages;
using AnalyzeUI.Engine.Models;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using LUE.IO;
using Log = LUE.Logging.Log;
using System;
using System.Threading.Tasks;
using static AnalyzeKit.Proto.Messages.Log.Types;
using static AnalyzeKit.Proto.Messages.Progress.Types;

namespace AnalyzeUI.Engine.Callbacks
{
    /// <summary>
    /// Owns the callback server for its whole life: it is started in the constructor and stopped
    /// only through ExitAsync.
    /// </summary>
    public class EngineCallbacks
    {
        private readonly Server server;
        public int Port { get; }
        public EngineCallbacks(EngineContext context, int port)
        {
            Port = port;
            server = new Server
            {
                Services =
                {
                    AnalyzeMounterActionsGreeter.BindService(new EngineMounterCallbacks(context)),
                    AnalyzeParserActionsGreeter.BindService(new EngineParserCallbacks(context)),
                    AnalyzeFuncActionsGreeter.BindService(new EngineFuncCallbacks(context)),
                    AnalyzeResourceActionsGreeter.BindService(new EngineResourceCallbacks(context)),
                },
                Ports = { new ServerPort("127.0.0.1", port, ServerCredentials.Insecure) }
            };
            server.Start();
        }

        /// <summary>
        /// Returns the shutdown task; callers await it to know when the server has stopped.
        /// </summary>
        public Task ExitAsync()
        {
            return server?.ShutdownAsync();
        }
    }
    /// <summary>
    /// Routes streamed progress and log messages for funcs into engineContext.FuncContext.
    /// </summary>
    public sealed class EngineFuncCallbacks : AnalyzeFuncActionsGreeter.AnalyzeFuncActionsGreeterBase
    {
        private readonly EngineContext engineContext;

        public EngineFuncCallbacks(EngineContext engineContext)
        {
            this.engineContext = engineContext;
        }

        /// <summary>
        /// Reads the client stream until the engine ends it, forwarding each progress update in
        /// arrival order. An exception from one handler is logged and the loop goes on, so one bad
        /// message does not end the stream. Empty is returned only when the stream completes. With
        /// no context, the stream is not read at all.
        /// </summary>
        public override async Task<Empty> ProgressValueChange(IAsyncStreamReader<ValueChangeRequest> requestStream, ServerCallContext context)
        {
            if (engineContext == null)
            {
                return new Empty();
            }

            while (await requestStream.MoveNext().ConfigureAwait(false))
            {
                try
                {
                    var request = requestStream.Current;
                    engineContext.FuncContext.OnFuncProgressChanged(request.Key, request.Flags, request.ProgressValue);
                }
                catch (Exception ex)
                {
                    Log.Error("EngineFuncCallbacks.ProgressValueChange", ex);
                }
            }

            return new Empty();
        }

        /// <summary>
        /// Same loop as ProgressValueChange, but it forwards each log line with its type and
        /// message to OnFuncLog.
        /// </summary>
        public override async Task<Empty> LogOutput(IAsyncStreamReader<LogOutputRequest> requestStream, ServerCallContext context)
        {
            if (engineContext == null)
            {
                return new Empty();
            }

            while (await requestStream.MoveNext().ConfigureAwait(false))
            {
                try
                {
                    var request = requestStream.Current;
                    engineContext.FuncContext.OnFuncLog(request.Key, request.Flags, request.LogType, request.Msg);
                }
                catch (Exception ex)
                {
                    Log.Error("EngineFuncCallbacks.LogOutput", ex);
                }
            }

            return new Empty();
        }
    }
    /// <summary>
    /// Routes mounter requests into engineContext.MountContext: password prompts, progress and log
    /// lines.
    /// </summary>
    public sealed class EngineMounterCallbacks : AnalyzeMounterActionsGreeter.AnalyzeMounterActionsGreeterBase
    {
        private readonly EngineContext engineContext;

        public EngineMounterCallbacks(EngineContext engineContext)
        {
            this.engineContext = engineContext;
        }

        /// <summary>
        /// Awaits the mount context for a password tied to the request key and flags. A null, empty
        /// or whitespace-only answer is sent back as an empty string. With no context, the reply is
        /// a one-character string holding the NUL character.
        /// </summary>
        public override async Task<GetPasswordHandleResponse> GetPasswordHandle(GetPasswordHandleRequest request, ServerCallContext context)
        {
            if (engineContext == null)
            {
                return new GetPasswordHandleResponse()
                {
                    Password = ((char)0).ToString()
                };
            }

            string password = await engineContext.MountContext.GetPasswordAsync(request.Key, request.Flags).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(password))
            {
                password = string.Empty;
            }

            return new GetPasswordHandleResponse()
            {
                Password = password
            };
        }

        /// <summary>
        /// Forwards each streamed progress value to OnMountProgressChanged; a failing message is
        /// logged and skipped.
        /// </summary>
        public override async Task<Empty> ProgressValueChange(IAsyncStreamReader<ValueChangeRequest> requestStream, ServerCallContext context)
        {
            if (engineContext == null)
            {
                return new Empty();
            }

            while (await requestStream.MoveNext().ConfigureAwait(false))
            {
                try
                {
                    var request = requestStream.Current;
                    engineContext.MountContext.OnMountProgressChanged(request.Key, request.Flags, request.ProgressValue);
                }
                catch (Exception ex)
                {
                    Log.Error("EngineMounterCallbacks.ProgressValueChange", ex);
                }
            }

            return new Empty();
        }

        /// <summary>
        /// Forwards each streamed log line to OnMountLog; a failing message is logged and reading
        /// goes on.
        /// </summary>
        public override async Task<Empty> LogOutput(IAsyncStreamReader<LogOutputRequest> requestStream, ServerCallContext context)
        {
            if (engineContext == null)
            {
                return new Empty();
            }

            while (await requestStream.MoveNext().ConfigureAwait(false))
            {
                try
                {
                    var request = requestStream.Current;
                    engineContext.MountContext.OnMountLog(request.Key, request.Flags, request.LogType, request.Msg);
                }
                catch (Exception ex)
                {
                    Log.Error("EngineMounterCallbacks.LogOutput", ex);
                }
            }

            return new Empty();
        }
    }
}
