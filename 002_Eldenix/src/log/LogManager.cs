/*
 * Callbacks raised for a new API, connection or error log item; error items use the plain LogItem
 * type.
 */
using Eldenix.log.models;

namespace Eldenix.log
{
    public delegate void NewApiLogItemHandler(ApiLogItem _apiLogItem);

    public delegate void NewConnectionLogItemHandler(ConnectionLogItem _connectionLogItem);

    public delegate void NewErrorLogItemHandler(LogItem _errorLogItem);
}
