/*
 * Writes function progress and log messages from the engine to the application log, each prefixed
 * with the request key and flags.
 */
using System;
using AnalyzeKit.Proto.Messages;
using LUE.Logging;
using Log = LUE.Logging.Log;

namespace AnalyzeUI.Engine.Models
{
    public class FuncContext
    {
        private readonly EngineContext engineContext;

        public FuncContext(EngineContext engineContext)
        {
            this.engineContext = engineContext;
        }

        public void OnFuncProgressChanged(string requestKey, string requestFlags, double requestProgressValue)
        {
            // Progress is only logged at Info; nothing is stored or forwarded.
            Log.Info($"{requestKey}, {requestFlags}: {requestProgressValue}");
        }

        public void OnFuncLog(string requestKey, string requestFlags, AnalyzeKit.Proto.Messages.Log.Types.LogType requestLogType, string requestMsg)
        {
            switch (requestLogType)
            {
                case AnalyzeKit.Proto.Messages.Log.Types.LogType.Info:
                    // Messages read like "key, flags: text".
                    Log.Info(requestKey + ", " + requestFlags + ": " + requestMsg);
                    break;
                case AnalyzeKit.Proto.Messages.Log.Types.LogType.Warn:
                    Log.Warn(requestKey + ", " + requestFlags + ": " + requestMsg);
                    break;
                case AnalyzeKit.Proto.Messages.Log.Types.LogType.Error:
                    Log.Error(requestKey + ", " + requestFlags + ": " + requestMsg);
                    break;
                default:
                    // Any log type other than Info, Warn or Error throws to the caller instead of
                    // being logged.
                    throw new ArgumentOutOfRangeException(nameof(requestLogType), requestLogType, null);
            }
        }
    }
}
