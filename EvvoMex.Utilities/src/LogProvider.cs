namespace EvvoMex.Utilities
{
    /// <summary>
    /// The logger every part writes to; the console unless a program sets another.
    /// </summary>
    public static class LogProvider
    {
        public static ILoggingProvider Log { get; set; } = new ConsoleLoggingProvider();
    }
}
