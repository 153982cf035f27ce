/*
 * An immutable log line with its level, its text and the local time it was created.
 */
using System;
using LUE.Logging;

namespace AnalyzeUI.Engine.Models
{
    public sealed class ProgressLog
    {
        public LogLevel Level { get; }
        public string Message { get; }
        public DateTime Time { get; } = DateTime.Now;

        public ProgressLog(LogLevel level, string message)
        {
            this.Level = level;
            Message = message;
        }
    }
}
