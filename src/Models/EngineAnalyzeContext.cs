/*
 * Tracks the progress of each parser in one analysis run, keyed by parser key, as parser callbacks
 * report creation, logs, status, percentage and data counts. A parser counter and an async
 * manual-reset event work together: OnParserCreate increments and resets, terminal statuses
 * decrement, and the event is set when the count reaches zero. WaitAsync lets a caller await that
 * point, and OnParserCrashed releases it early. Progress updates also push a recalculation of the
 * owning EngineContext's weighted total.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AnalyzeKit.Proto.Messages;
using LUE.Logging;
using Log = AnalyzeKit.Proto.Messages.Log;
using Nito.AsyncEx;
using AnalyzeUI.Engine.Services;

namespace AnalyzeUI.Engine.Models
{
    public class EngineAnalyzeContext
    {
        private readonly EngineContext engineContext;
        private readonly EngineService engineService;
        /// <summary>
        /// Incremented in OnParserCreate and decremented only on Exception or Finished, so it
        /// counts parsers that have not yet ended.
        /// </summary>
        private int parserCount;
        public ProgressInfoCollection Progresses { get; } = new ProgressInfoCollection();
        /// <summary>
        /// Awaited through WaitAsync; once set it stays set until the next OnParserCreate resets
        /// it.
        /// </summary>
        readonly AsyncManualResetEvent asyncManualResetEvent = new AsyncManualResetEvent();
        public EngineAnalyzeContext(EngineContext engineContext, EngineService engineService)
        {
            this.engineContext = engineContext;
            this.engineService = engineService;
        }

        public void OnParserCreate(string parserKey)
        {
            var info = Progresses.FindProgressInfo(parserKey);
            // Parser plugins are searched before data-file parser plugins; if neither list has the
            // key, or both are still null, the icon is null and the header falls back to the raw
            // key.
            var plug = engineService.ParserPlugins?.FirstOrDefault(x => x.Key == parserKey)
                       ?? engineService.DataFileParserPlugins?.FirstOrDefault(x => x.Key == parserKey);
            info.Icon = plug?.Icon;
            info.Header = plug?.Name ?? parserKey;
            info.Status = ProgressStatus.Waiting;
            // A new run waits for its own parsers, so the event set by an earlier run is reset.
            asyncManualResetEvent.Reset();
            Interlocked.Increment(ref parserCount);
        }

        public void OnParserLog(string parserKey, Log.Types.LogType messageType, string message)
        {
            var info = Progresses.FindProgressInfo(parserKey);
            // Only Warn and Error keep their level; every other log type, including unknown
            // values, is recorded as Info.
            var logType = messageType switch
            {
                Log.Types.LogType.Warn => LogLevel.Warn,
                Log.Types.LogType.Error => LogLevel.Error,
                _ => LogLevel.Info
            };
            info.Logs.AddLog(new ProgressLog(logType, message));
        }

        public void OnParserStatusChanged(string parserKey, Progress.Types.PluginStatus status)
        {
            var info = Progresses.FindProgressInfo(parserKey);
            // Statuses other than Starting, Exception and Finished show as None.
            info.Status = status switch
            {
                Progress.Types.PluginStatus.Starting => ProgressStatus.Working,
                Progress.Types.PluginStatus.Exception => ProgressStatus.Failed,
                Progress.Types.PluginStatus.Finished => ProgressStatus.Successful,
                _ => ProgressStatus.None
            };

            // Only the two terminal statuses decrement the counter; Starting leaves it unchanged,
            // so each created parser must eventually report one terminal status for the event to
            // be set.
            switch (status)
            {
                case Progress.Types.PluginStatus.Exception:
                case Progress.Types.PluginStatus.Finished:
                    Interlocked.Decrement(ref parserCount);
                    // Example: two parsers are created (count 2); one finishes (1), the other
                    // throws (0), so the event is set and WaitAsync callers continue.
                    if (parserCount <= 0)
                    {
                        asyncManualResetEvent.Set();
                    }
                    break;
            }
        }

        public void OnParserProgressChanged(string parserKey, double progress)
        {
            var info = Progresses.FindProgressInfo(parserKey);
            // Parsers report a percentage, while ProgressInfo holds a fraction: 45 becomes 0.45.
            info.Progress = progress / 100;
            engineContext.OnProgressChanged();
            Progresses.OnTotalChanged();
        }

        public void OnDataNotify(string parserKey, string sourceApp, string modelType, List<int> ids, int total, int totalRecovery, string ruleFilePath, string rulePath)
        {
            var info = Progresses.FindProgressInfo(parserKey);
            // Counts accumulate, so several notifications from the same parser add up instead of
            // replacing each other.
            info.Total += total;
            info.TotalRecovery += totalRecovery;
            Progresses.OnTotalChanged();
        }

        internal Task WaitAsync() => asyncManualResetEvent.WaitAsync();

        /// <summary>
        /// Sets the event without touching the counter, so waiters are released even though no
        /// terminal status arrived.
        /// </summary>
        public void OnParserCrashed()
        {
            if (!asyncManualResetEvent.IsSet)
                asyncManualResetEvent.Set();
        }
    }
}
