using System;
using EvvoMex.Utilities;

namespace Jalrobex.Windows
{
    /// <summary>
    /// Hands errors of the engine and the hub to the shared logger.
    /// </summary>
    public static class EventLogger
    {
        public static void LogMessage(Exception ex)
        {
            LogProvider.Log.LogMessage(ex);
        }
    }
}
