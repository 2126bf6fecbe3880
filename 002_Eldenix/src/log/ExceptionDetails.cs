/*
 * Formats an exception and its chain of inner exceptions into one text with three sections: types,
 * messages and stack traces. Each helper walks the InnerException chain from the outermost
 * exception and numbers entries from 0, so the same number marks the same exception in every
 * section.
 */
using System;
using System.Text;

namespace Eldenix.log
{
    public static class ExceptionDetails
    {
        public static string getExceptionDetails(Exception e)
        {
            StringBuilder details = new StringBuilder();

            details.AppendLine("Exception classes:");
            details.AppendLine(getExceptionTypeStack(e));

            details.AppendLine("Exception messages:");
            details.AppendLine(getExceptionMessageStack(e));

            details.AppendLine("Stack Traces:");
            details.AppendLine(getExceptionCallStack(e));

            return details.ToString();
        }

        private static string getExceptionTypeStack(Exception e)
        {
            if (e != null)
            {
                StringBuilder typeStack = new StringBuilder();
                int counter = 0;

                do
                {
                    typeStack.AppendFormat("{0}: {1}\n", counter++, e.GetType());
                    e = e.InnerException;
                }
                while (e != null);

                return typeStack.ToString();
            }

            return "";
        }

        private static string getExceptionMessageStack(Exception e)
        {
            if (e != null)
            {
                StringBuilder messageStack = new StringBuilder();
                int counter = 0;

                do
                {
                    messageStack.AppendFormat("{0}: {1}\n", counter++, e.Message);
                    e = e.InnerException;
                }
                while (e != null);

                return messageStack.ToString();
            }

            return "";
        }

        private static string getExceptionCallStack(Exception e)
        {
            if (e != null)
            {
                StringBuilder stackTrace = new StringBuilder();
                int counter = 0;

                do
                {
                    // StackTrace is null for an exception that was never thrown, and AppendFormat
                    // writes null arguments as empty text, so such an entry shows only its number.
                    stackTrace.AppendFormat("{0}: {1}\n", counter++, e.StackTrace);
                    e = e.InnerException;
                }
                while (e != null);

                return stackTrace.ToString();
            }

            return "";
        }
    }
}
