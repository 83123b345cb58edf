/*
 * Writes log output to the console: every message is printed whatever its level, and an exception
 * shows only its Message text.
 */
using System;

namespace EvvoMex.Utilities
{

    public class ConsoleLoggingProvider : ILoggingProvider
    {

        public LogEventLevel LoggingLevel { get; set; }

        public void LogMessage(Exception ex)
        {
            Console.WriteLine(ex.Message);
        }

        public void LogMessage(string message, LogEventLevel messageType)
        {
            Console.WriteLine(message);
        }
    }
}
