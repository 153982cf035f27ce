/*
 * Receives client-streamed gRPC calls from the parser side and relays each message to the shared
 * EngineContext. Data notifications go to both AnalyzeContext and DataContext, while log lines,
 * status changes and progress values go to AnalyzeContext only. Every method drains its stream one
 * message at a time, logs any exception from handling a message and moves on to the next, and
 * answers with a single Empty once the client finishes sending.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AnalyzeKit.Proto;
using static AnalyzeKit.Proto.Messages.Log.Types;
using static AnalyzeKit.Proto.Messages.Progress.Types;
using AnalyzeUI.Engine.Models;
using Grpc.Core;
using LUE.Logging;

namespace AnalyzeUI.Engine.Callbacks;

public sealed class EngineParserCallbacks : AnalyzeParserActionsGreeter.AnalyzeParserActionsGreeterBase
{
    /// <summary>
    /// Shared by all four streaming handlers; if it is null, each handler answers at once without
    /// reading a single message.
    /// </summary>
    private readonly EngineContext engineContext;

    public EngineParserCallbacks(EngineContext engineContext)
    {
        this.engineContext = engineContext;
    }

    public override async Task<Google.Protobuf.WellKnownTypes.Empty> DataNotify(IAsyncStreamReader<DataNotifyRequest> requestStream, ServerCallContext context)
    {
        if (engineContext is null)
        {
            return new Google.Protobuf.WellKnownTypes.Empty();
        }

        // MoveNext sits outside the try, so a failure while reading the stream leaves the loop and
        // ends the call with that exception instead of being logged here; a normal end of stream
        // returns false and falls through to the Empty reply.
        while (await requestStream.MoveNext().ConfigureAwait(false))
        {
            try
            {
                var request = requestStream.Current;
                // AnalyzeContext and DataContext are notified in separate try blocks, in this
                // order, so an exception in the first still lets the second receive the same
                // message. Ids is copied with ToList for each call, so the two receivers get
                // distinct lists.
                try
                {
                    engineContext.AnalyzeContext.OnDataNotify(request.Key, request.SourceApp, request.ModelType, request.Ids.ToList(), request.Total, request.TotalRecovery, request.RuleFilePath, request.RulePath);
                }
                catch (Exception e)
                {
                    Log.Error(nameof(EngineParserCallbacks) + "." + nameof(DataNotify), e);
                }

                try
                {
                    engineContext.DataContext.OnDataNotify(request.Key, request.SourceApp, request.ModelType, request.Ids.ToList(), request.Total, request.TotalRecovery, request.RuleFilePath, request.RulePath);
                }
                catch (Exception e)
                {
                    Log.Error(nameof(EngineParserCallbacks) + "." + nameof(DataNotify), e);
                }

            }
            catch (Exception e)
            {
                // Catches anything thrown outside the two inner blocks, such as reading Current,
                // so one bad message does not end the stream.
                Log.Error(nameof(EngineParserCallbacks) + "." + nameof(DataNotify), e);
            }
        }

        return new Google.Protobuf.WellKnownTypes.Empty();
    }

    public override async Task<Google.Protobuf.WellKnownTypes.Empty> LogOutput(IAsyncStreamReader<LogOutputRequest> requestStream, ServerCallContext context)
    {
        if (engineContext is null)
        {
            return new Google.Protobuf.WellKnownTypes.Empty();
        }

        while (await requestStream.MoveNext().ConfigureAwait(false))
        {
            try
            {
                var request = requestStream.Current;
                // Each log line is forwarded with its key and LogType; a message that throws is
                // logged and skipped.
                engineContext.AnalyzeContext.OnParserLog(request.Key, request.LogType, request.Msg);
            }
            catch (Exception e)
            {
                Log.Error(nameof(EngineParserCallbacks) + "." + nameof(LogOutput), e);
            }
        }

        return new Google.Protobuf.WellKnownTypes.Empty();
    }

    public override async Task<Google.Protobuf.WellKnownTypes.Empty> ProgressStatusChange(IAsyncStreamReader<StatusChangeRequest> requestStream, ServerCallContext context)
    {
        if (engineContext is null)
        {
            return new Google.Protobuf.WellKnownTypes.Empty();
        }

        while (await requestStream.MoveNext().ConfigureAwait(false))
        {
            try
            {
                var request = requestStream.Current;
                engineContext.AnalyzeContext.OnParserStatusChanged(request.Key, request.PluginStatus);
            }
            catch (Exception e)
            {
                Log.Error(nameof(EngineParserCallbacks) + "." + nameof(ProgressStatusChange), e);
            }
        }

        return new Google.Protobuf.WellKnownTypes.Empty();
    }

    public override async Task<Google.Protobuf.WellKnownTypes.Empty> ProgressValueChange(IAsyncStreamReader<ValueChangeRequest> requestStream, ServerCallContext context)
    {
        if (engineContext is null)
        {
            return new Google.Protobuf.WellKnownTypes.Empty();
        }

        while (await requestStream.MoveNext().ConfigureAwait(false))
        {
            try
            {
                var request = requestStream.Current;
                engineContext.AnalyzeContext.OnParserProgressChanged(request.Key, request.ProgressValue);
            }
            catch (Exception e)
            {
                Log.Error(nameof(EngineParserCallbacks) + "." + nameof(ProgressValueChange), e);
            }
        }

        return new Google.Protobuf.WellKnownTypes.Empty();
    }
}
