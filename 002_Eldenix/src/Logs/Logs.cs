/*
 * Log callback signature and entry categories; an unset category reads as DEBUG, value 0.
 */
using Eldenix.Preferences;

namespace Eldenix.Logs
{
    public delegate void LogMessageHandler(LogItem _entity);

    public enum LogItemType
    {
        DEBUG,
        TO_SERVER,
        FROM_SERVER,
        EXCEPTION
    }
}
