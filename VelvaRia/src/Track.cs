using System;
using RenbeTro.BaseApi.Logging;
using Sentry;

namespace VelvaRia
{
    /// <summary>
    /// The app's log: entries go to the base library's log, exceptions to Sentry as well.
    /// </summary>
    public static class Track
    {
        /// <summary>
        /// A null ex logs a null message and is still handed to Sentry.
        /// </summary>
        public static void Exception(string tag, Exception ex)
        {
            Log.WriteEntry(LogLevel.Error, tag, ex?.Message, ex);
            SentrySdk.CaptureException(ex);
        }

        public static void Info(string tag, string message) => Log.WriteEntry(LogLevel.Info, tag, message, null);

        public static void Warning(string tag, string message) => Log.WriteEntry(LogLevel.Warning, tag, message, null);

        /// <summary>
        /// Event, Success and State log at Info and Failed logs at Warning, so the method's name is
        /// not kept as a level.
        /// </summary>
        public static void Event(string tag, string message) => Log.WriteEntry(LogLevel.Info, tag, message, null);

        public static void Success(string tag, string message) => Log.WriteEntry(LogLevel.Info, tag, message, null);

        public static void Failed(string tag, string message) => Log.WriteEntry(LogLevel.Warning, tag, message, null);

        public static void State(string tag, string message) => Log.WriteEntry(LogLevel.Info, tag, message, null);

        public static void WriteDebug(string tag, string message) => Log.WriteEntry(LogLevel.Debug, tag, message, null);
    }
}
