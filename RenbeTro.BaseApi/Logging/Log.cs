using System;
using System.Diagnostics;

namespace RenbeTro.BaseApi.Logging
{
    /// <summary>
    /// Ordered by severity; the level filter compares these numbers.
    /// </summary>
    public enum LogLevel
    {
        Verbose = 0,
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        None = 5
    }

    /// <summary>
    /// Writes log entries at or above the active level to the trace output.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// With the default Debug, Verbose entries are dropped.
        /// </summary>
        public static LogLevel ActiveLogLevel { get; set; } = LogLevel.Debug;

        public static void WriteEntry(string tag, string message)
        {
            WriteEntry(LogLevel.Debug, tag, message, null);
        }

        public static void WriteEntry(Exception ex)
        {
            // A null exception gives an Error entry with an empty tag and message.
            WriteEntry(LogLevel.Error, ex?.Source, ex?.Message, ex);
        }

        public static void WriteEntry(LogLevel level, string tag, string message, Exception ex)
        {
            // None is never written; setting ActiveLogLevel to None silences every entry.
            if (level < ActiveLogLevel || level == LogLevel.None)
                return;
            Trace.WriteLine($"{DateTime.Now:O} [{level}] {tag}: {message}{(ex == null ? string.Empty : Environment.NewLine + ex)}");
        }
    }
}
