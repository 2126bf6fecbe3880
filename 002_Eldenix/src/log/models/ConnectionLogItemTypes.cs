/*
 * Gives the severity of a connection log entry: info, warning or error.
 */
namespace Eldenix.log.models
{
    public enum ConnectionLogItemTypes
    {
        INFO, WARNING, ERROR
    }
}
