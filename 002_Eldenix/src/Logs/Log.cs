/*
 * Keeps the last 100 log items in a fixed ring buffer and raises NewMessage for each new one. The
 * d, sreq, sresp and e methods all write through writeln, which stores the item under a lock on
 * the buffer. getCache reads the buffer oldest first, and flush appends only its debug and
 * exception items to the log file. Exception details are turned into text by walking the
 * inner-exception chain. A single log window is created on demand and forgotten when it closes.
 */
using Eldenix.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Eldenix.Logs
{
    public class Log
    {
        /// <summary>
        /// Событие изменения кеша
        /// </summary>
        public static event LogMessageHandler NewMessage;

        /// <summary>
        /// Returns a snapshot ordered oldest to newest. For example, after 105 writes, index is 105
        /// and ind is 5. Because the buffer has wrapped, slots 5..99 come first, then slots 0..4.
        /// After only 3 writes, just slots 0..2 are returned.
        /// </summary>
        public static List<LogItem> getCache()
        {
            List<LogItem> res = new List<LogItem>();

            // Locking keeps writeln from moving index or replacing a slot while the copy is being
            // made.
            lock (cache)
            {
                var ind = index % CACHE_SIZE;

                if (index >= CACHE_SIZE)
                    for (int t = ind; t < CACHE_SIZE; t++)
                        res.Add(cache[t]);

                for (int t = 0; t < ind; t++)
                    res.Add(cache[t]);
            }

            return res;
        }

        /// <summary>
        /// Показывает окно лога 
        /// </summary>
        public static void openLogWindow()
        {
            // Only one window exists at a time; a second call brings the existing one to the front
            // instead of opening another.
            if (logWin == null)
            {
                logWin = new LogWindow();
                logWin.Closed += logWin_Closed;
                logWin.Show();
            }
            else
            {
                logWin.Show();
                logWin.Activate();
            }
        }

        /// <summary>
        /// Unhooking the handler and clearing the reference makes the next openLogWindow build a
        /// fresh window.
        /// </summary>
        static void logWin_Closed(object sender, EventArgs e)
        {
            logWin.Closed -= logWin_Closed;
            logWin = null;
        }

        /// <summary>
        /// Открывает файл с лог записями в программе по умолчанию
        /// </summary>
        public static void openLogFile()
        {
            // Any failure to start the default program is swallowed and nothing is reported.
            try
            {
                Process.Start(Eldenix.utils.Paths.LOG_FILE);
            }
            catch
            { }
        }

        /// <summary>
        /// Открывает папку с лог записями в программе по умолчанию
        /// </summary>
        public static void openWorkDirectory()
        {
            try
            {
                Process.Start(Eldenix.utils.Paths.WORK_DIR);
            }
            catch
            { }
        }

        /// <summary>
        /// d and e take an optional exception whose details are appended to the message; sreq and
        /// sresp only tag traffic direction.
        /// </summary>
        public static void d(string _tag, string _msg, Exception _e = null)
        {
            writeln(LogItemType.DEBUG, _tag, _msg, _e);
        }

        public static void sreq(string _tag, string _msg)
        {
            writeln(LogItemType.TO_SERVER, _tag, _msg);
        }

        public static void sresp(string _tag, string _msg)
        {
            writeln(LogItemType.FROM_SERVER, _tag, _msg);
        }

        public static void e(string _tag, string _msg, Exception _e = null)
        {
            writeln(LogItemType.EXCEPTION, _tag, _msg, _e);
        }

        /// <summary>
        /// Appends the exception text to the message, then stores the item in slot index %
        /// CACHE_SIZE, overwriting the oldest item once the buffer is full. The event is raised
        /// after the lock is released, so a UI-thread handler that calls getCache does not wait on
        /// a lock held by a thread blocked in the dispatcher call.
        /// </summary>
        static void writeln(LogItemType _type, string _tag, string _msg, Exception _e = null)
        {
            if (_e != null)
            {
                _msg += " ";
                _msg += getExcInfo(_e);
            }

            var li = new LogItem(_type, _tag, _msg);

            lock (cache)
            {
                // The post-increment puts write 0 in slot 0 and write 100 back in slot 0.
                cache[index++ % CACHE_SIZE] = li;
            }

            // сообщаем о новом сообщении
            Invoker.Invoke(NewMessage, li);
        }

        /// <summary>
        /// Сбрасывает кэш в лог файл
        /// </summary>
        public static void flush()
        {
            // Walks the buffer in the same oldest-first order as getCache, but keeps only DEBUG
            // and EXCEPTION items. TO_SERVER and FROM_SERVER items never reach the file. The file
            // write happens after the lock is released.
            var sb = new StringBuilder();
            
            lock (cache)
            {
                var ind = index % CACHE_SIZE;

                if (index >= CACHE_SIZE)
                    for (int t = ind; t < CACHE_SIZE; t++)
                    {
                        var li = cache[t];

                        if (li.type == LogItemType.DEBUG || li.type == LogItemType.EXCEPTION)
                            sb.AppendLine(li.ToString());
                    }

                for (int t = 0; t < ind; t++)
                {
                    var li = cache[t];

                    if (li.type == LogItemType.DEBUG || li.type == LogItemType.EXCEPTION)
                        sb.AppendLine(li.ToString());
                }
            }

            File.AppendAllText(Eldenix.utils.Paths.LOG_FILE, sb.ToString());
        }

        /// <summary>
        /// Builds three sections: types, messages and stack traces. Each section numbers the chain
        /// from 0, the outermost exception, inward.
        /// </summary>
        public static string getExcInfo(Exception exception)
        {
            var sb = new StringBuilder();

            sb.AppendLine("Exception classes:   ");
            sb.Append(getExceptionTypeStack(exception));
            sb.AppendLine("");
            sb.AppendLine("Exception messages: ");
            sb.Append(getExceptionMessageStack(exception));
            sb.AppendLine("");
            sb.AppendLine("Stack Traces:");
            sb.Append(getExceptionCallStack(exception));
            sb.AppendLine("");

            return sb.ToString();
        }

        /// <summary>
        /// An exception with one inner exception yields "0: outer type" and "1: inner type".
        /// </summary>
        private static string getExceptionTypeStack(Exception e)
        {
            // A null exception gives an empty section rather than throwing.
            if (e == null) return "";

            var sb = new StringBuilder();

            sb.Append("0: ");
            sb.AppendLine(e.GetType().ToString());

            int index = 1;

            while (e.InnerException != null)
            {
                e = e.InnerException;
                sb.Append(index++);
                sb.Append(": ");
                sb.AppendLine(e.GetType().ToString());
            }

            return sb.ToString();
        }

        private static string getExceptionMessageStack(Exception e)
        {
            if(e == null) return "";

            var sb = new StringBuilder();

            sb.Append("0: ");
		    sb.AppendLine(e.Message);

            int index = 1;

            while (e.InnerException != null)
            {
                e = e.InnerException;
                sb.Append(index++);
                sb.Append(": ");
                sb.AppendLine(e.Message);
            }

            return sb.ToString();
        }

        private static string getExceptionCallStack(Exception e)
        {
            if(e == null) return "";

            var sb = new StringBuilder();

            sb.Append("0: ");
            sb.AppendLine(e.StackTrace);

            int index = 1;

            while (e.InnerException != null)
            {
                e = e.InnerException;
                sb.Append(index++);
                sb.Append(": ");
                sb.AppendLine(e.StackTrace);
            }

            return sb.ToString();
        }

        const int CACHE_SIZE = 100;

        static LogItem[] cache = new LogItem[CACHE_SIZE];
        /// <summary>
        /// Counts every write ever made. The slot is index % CACHE_SIZE, and index &gt;= CACHE_SIZE
        /// means the buffer has wrapped.
        /// </summary>
        static int index;

        static LogWindow logWin;
    }
}
