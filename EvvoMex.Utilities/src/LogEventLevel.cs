/*
 * Log severities from Verbose, value zero, up to Off, value six.
 */
namespace EvvoMex.Utilities
{
    public enum LogEventLevel
    {
        Verbose,
        Debug,
        Information,
        Warning,
        Error,
        Fatal,
        Off
    }
}
