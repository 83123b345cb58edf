/*
 * Contract for log sinks: a level setting plus message and exception logging.
 */
using System;

namespace EvvoMex.Utilities
{
    public interface ILoggingProvider
    {
        LogEventLevel LoggingLevel { get; set; }
        void LogMessage(string message, LogEventLevel messageType);
        void LogMessage(Exception ex);
    }
}
