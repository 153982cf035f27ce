// Replacement of LUE's log: one line per entry on standard error.
using System;

namespace LUE.Logging
{
    public enum LogLevel
    {
        Info,
        Warn,
        Error
    }

    public static class Log
    {
        public static void Info(string message, Exception exception = null) => Write(LogLevel.Info, message, exception);

        public static void Warn(string message, Exception exception = null) => Write(LogLevel.Warn, message, exception);

        public static void Error(string message, Exception exception = null) => Write(LogLevel.Error, message, exception);

        public static void Error(Exception exception) => Write(LogLevel.Error, null, exception);

        private static void Write(LogLevel level, string message, Exception exception)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
            if (exception != null)
            {
                line += " " + exception.ToString().Replace(Environment.NewLine, " | ");
            }
            Console.Error.WriteLine(line);
        }
    }
}
