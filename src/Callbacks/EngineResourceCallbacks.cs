/*
 * Receives the client-streamed export progress call and passes each message's Value and MaxValue
 * to the ResourceContext of the shared EngineContext. Messages are handled one at a time; an
 * exception from one is logged and the loop continues, and the call returns Empty when the stream
 * ends.
 */
using System;
using System.Threading.Tasks;
using AnalyzeKit.Proto;
using AnalyzeUI.Engine.Models;
using Grpc.Core;
using LUE.Logging;

namespace AnalyzeUI.Engine.Callbacks;

public sealed class EngineResourceCallbacks : AnalyzeResourceActionsGreeter.AnalyzeResourceActionsGreeterBase
{
    private readonly EngineContext engineContext;

    public EngineResourceCallbacks(EngineContext engineContext)
    {
        this.engineContext = engineContext;
    }

    public override async Task<Google.Protobuf.WellKnownTypes.Empty> ExportProgressChange(IAsyncStreamReader<ResourceExportProgressChangeRequest> requestStream, ServerCallContext context)
    {
        // With no context, the stream is left unread and the call completes immediately.
        if (engineContext is null)
        {
            return new Google.Protobuf.WellKnownTypes.Empty();
        }

        while (await requestStream.MoveNext().ConfigureAwait(false))
        {
            try
            {
                var request = requestStream.Current;
                engineContext.ResourceContext.OnProgressChanged(request.Value, request.MaxValue);
            }
            catch (Exception e)
            {
                Log.Error(nameof(EngineResourceCallbacks) + "." + nameof(ExportProgressChange), e);
            }
        }

        return new Google.Protobuf.WellKnownTypes.Empty();
    }
}
