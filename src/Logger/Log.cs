/*
 * Sends errors to Trace.TraceError and debug lines to Trace.WriteLine under the category "Debug",
 * each prefixed with the source type. Output goes to whatever trace listeners are configured.
 */
using System;
using System.Diagnostics;

namespace Encore.Logger
{
    /// <summary>
    /// Writes log entries through System.Diagnostics.Trace.
    /// </summary>
    public static class Log
    {
        public static void LogError(string message, System.Exception exception, Type sourceType)
        {
            // The exception is formatted with its ToString, which includes its type, message and
            // stack trace.
            Trace.TraceError("{0}: {1} {2}", sourceType, message, exception);
        }

        public static void LogError(string message, Type sourceType)
        {
            Trace.TraceError("{0}: {1}", sourceType, message);
        }

        public static void LogDebug(string message, Type sourceType)
        {
            Trace.WriteLine(string.Format("{0}: {1}", sourceType, message), "Debug");
        }
    }
}
