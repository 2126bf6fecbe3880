using System.Collections.Generic;
using System.Text;
using System.IO;
using Eldenix.log.models;
using Eldenix.utils;

namespace Eldenix.log
{
    public static class Log
    {
        private const int LOG_CAPACITY = 300; // max stored items
        private const bool DUPLICATE_CONNECTION_LOG_TO_CONSOLE = true;
        private const bool DUPLICATE_ERROR_LOG_TO_CONSOLE = true;
        private const bool DUPLICATE_API_LOG_TO_CONSOLE = false;
        private static LinkedList<ConnectionLogItem> connectionLogItems;//Reference to threadsafe!!!BUT. Use getConnectionLogItems getter instead.
        private static LinkedList<LogItem> errorLogItems;//Reference to thread safe! But. Use getErrorLogItems getter instead.
        private static LinkedList<ApiLogItem> apiLogItems;//Reference to thread safe! But. Use getApiLogItems getter instead.

        private static NewConnectionLogItemHandler newConnectionLogItem;
        private static NewErrorLogItemHandler newErrorLogItem;
        private static NewApiLogItemHandler newApiLogItem;

        static Log()
        {
            connectionLogItems = new LinkedList<ConnectionLogItem>();
            errorLogItems = new LinkedList<LogItem>();
            apiLogItems = new LinkedList<ApiLogItem>();

            logDeviceInfo();
        }

        public static event NewConnectionLogItemHandler NewConnectionLogItem
        {
            add { newConnectionLogItem += value; }
            remove { newConnectionLogItem -= value; }
        }

        public static event NewErrorLogItemHandler NewErrorLogItem
        {
            add
            {
                newErrorLogItem += value;
            }
            remove
            {
                newErrorLogItem -= value;
            }
        }

        public static event NewApiLogItemHandler NewApiLogItem
        {
            add
            {
                newApiLogItem += value;
            }
            remove
            {
                newApiLogItem -= value;
            }
        }

        public static LinkedList<ConnectionLogItem> getConnectionLogItems
        {
            get
            {
                LinkedList<ConnectionLogItem> result = null;
                lock (connectionLogItems)
                {
                    result = new LinkedList<ConnectionLogItem>(connectionLogItems);
                }
                return result;
            }
        }

        public static string getConnectionLog
        {
            get
            {
                string result = null;
                lock (connectionLogItems)
                {
                    result = listToString<ConnectionLogItem>(connectionLogItems);
                }
                return result;
            }
        }

        public static LinkedList<LogItem> getErrorLogItems
        {
            get
            {
                LinkedList<LogItem> result = null;
                lock (errorLogItems)
                {
                    result = new LinkedList<LogItem>(errorLogItems);
                }
                return result;
            }
        }

        public static string getErrorLog
        {
            get
            {
                string result = null;
                lock (errorLogItems)
                {
                    result = listToString<LogItem>(errorLogItems);
                }
                return result;
            }
        }

        public static LinkedList<ApiLogItem> getApiLogItems
        {
            get
            {
                LinkedList<ApiLogItem> result = null;
                lock (apiLogItems)
                {
                    result = new LinkedList<ApiLogItem>(apiLogItems);
                }
                return result;
            }
        }

        public static void clearConnectionLog()
        {
            lock (connectionLogItems)
            {
                connectionLogItems.Clear();
                logDeviceInfo();
            }
        }

        private static void logDeviceInfo()
        {
            logConnectionInfo("Log", "App version is {0}, OS version is {1}", App.VERSION, App.OS_VERSION_CODE);
        }

        public static void logConnectionInfo(string _tag, string _text, params object[] _args)
        {
            if (_args == null || _args.Length == 0)
                addConnectionLogItem(_tag, _text, ConnectionLogItemTypes.INFO);
            else
                addConnectionLogItem(_tag, string.Format(_text, _args), ConnectionLogItemTypes.INFO);
        }

        public static void logConnectionWarning(string _tag, string _text, params object[] _args)
        {
            if (_args == null || _args.Length == 0)
                addConnectionLogItem(_tag, _text, ConnectionLogItemTypes.WARNING);
            else
                addConnectionLogItem(_tag, string.Format(_text, _args), ConnectionLogItemTypes.WARNING);
        }

        public static void logConnectionError(string _tag, string _text, params object[] _args)
        {
            if (_args == null || _args.Length == 0)
                addConnectionLogItem(_tag, _text, ConnectionLogItemTypes.ERROR);
            else
                addConnectionLogItem(_tag, string.Format(_text, _args), ConnectionLogItemTypes.ERROR);
        }

        public static void logConnectionError(string _tag, string _text, System.Exception e = null)
        {
            if (e == null)
                addConnectionLogItem(_tag, _text, ConnectionLogItemTypes.ERROR);
            else
                addConnectionLogItem(_tag, string.Format("{0}\n Exception details {1}", _text, ExceptionDetails.getExceptionDetails(e)), ConnectionLogItemTypes.ERROR);
        }

        private static void addConnectionLogItem(string _tag, string _text, ConnectionLogItemTypes _connectionLogItemType)
        {
            ConnectionLogItem logItem = new ConnectionLogItem(_tag, _text, _connectionLogItemType);

            lock (connectionLogItems)
            {
                connectionLogItems.AddLast(logItem);
                if (connectionLogItems.Count > LOG_CAPACITY)
                    connectionLogItems.RemoveFirst();
            }

            Invoker.Invoke(newConnectionLogItem, logItem);

#if TRACE || DEBUG
            if (DUPLICATE_CONNECTION_LOG_TO_CONSOLE)
                System.Console.WriteLine("C:" + _text);
#endif
        }

        public static void flushErrorLog()
        {
            File.AppendAllText(Paths.LOG_FILE, getErrorLog);
        }

        public static void logError(string _tag, string _text, System.Exception e = null)
        {
            if (e == null)
                addErrorLogItem(_tag, _text);
            else
                addErrorLogItem(_tag, string.Format("{0}\n Exception details {1}", _text, ExceptionDetails.getExceptionDetails(e)));
        }

        private static void addErrorLogItem(string _tag, string _text)
        {
            LogItem logItem = new LogItem(_tag, _text);

            lock (errorLogItems)
            {
                errorLogItems.AddLast(logItem);
                if (errorLogItems.Count > LOG_CAPACITY)
                    errorLogItems.RemoveFirst();
            }

            Invoker.Invoke(newErrorLogItem, logItem);

#if TRACE || DEBUG
            if (DUPLICATE_ERROR_LOG_TO_CONSOLE)
                System.Console.WriteLine("E:" + _text);
#endif
        }

        public static void logApiRequest(string _tag, string _text)
        {
            addApiLogItem(_tag, _text, ApiLogItemTypes.REQUEST);
        }

        public static void logApiResponse(string _tag, string _text)
        {
            addApiLogItem(_tag, _text, ApiLogItemTypes.RESPONSE);
        }

        public static void logApiError(string _tag, string _text, System.Exception e = null)
        {
            if (e == null)
                addApiLogItem(_tag, _text, ApiLogItemTypes.ERROR);
            else
                addApiLogItem(_tag, string.Format("{0}\n Exception details {1}", _text, ExceptionDetails.getExceptionDetails(e)), ApiLogItemTypes.ERROR);
        }

        private static void addApiLogItem(string _tag, string _text, ApiLogItemTypes _apiLogItemType)
        {
            ApiLogItem apiLogItem = new ApiLogItem(_tag, _text, _apiLogItemType);

            lock (apiLogItems)
            {
                apiLogItems.AddLast(apiLogItem);
                if (apiLogItems.Count > LOG_CAPACITY)
                    apiLogItems.RemoveFirst();
            }
            Invoker.Invoke(newApiLogItem, apiLogItem);
        }

        private static string listToString<T>(LinkedList<T> _list)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var logItem in _list)
            {
                stringBuilder.AppendLine(logItem.ToString());
            }
            return stringBuilder.ToString();
        }
    }
}
