/*
 * Gives each class a logger that writes one timestamped line per entry to
 * System.Diagnostics.Trace, tagged with the level and the class's short name. Every overload ends
 * in Write, which formats the message, appends the exception's type and message, and turns line
 * breaks into spaces. A logger keeps nothing but the class name, so a new one is made on each
 * call.
 */
using System;
using System.Diagnostics;

namespace Lantedor.Diagnostics.Logging
{
    /// <summary>
    ///     Gives the loggers of the classes; entries go to System.Diagnostics.Trace, one line each.
    /// </summary>
    public static class GlobalLogManager
    {
        public static ILogger GetClassLogger(Type type)
        {
            // Only the short type name is kept, so same-named classes in different namespaces log
            // under the same tag.
            return new TraceLogger(type.Name);
        }

        private class TraceLogger : ILogger
        {
            private readonly string m_className;

            public TraceLogger(string className)
            {
                m_className = className;
            }

            public void TraceDebug(string format, params object[] args) => Write("DEBUG", null, format, args);

            public void TraceDebug(Exception exception, string format, params object[] args) => Write("DEBUG", exception, format, args);

            public void TraceInformation(string format, params object[] args) => Write("INFO", null, format, args);

            public void TraceInformation(Exception exception, string format, params object[] args) => Write("INFO", exception, format, args);

            public void TraceWarning(string format, params object[] args) => Write("WARN", null, format, args);

            public void TraceWarning(Exception exception, string format, params object[] args) => Write("WARN", exception, format, args);

            public void TraceError(string format, params object[] args) => Write("ERROR", null, format, args);

            public void TraceError(Exception exception, string format, params object[] args) => Write("ERROR", exception, format, args);

            /// <summary>
            /// The exception's message serves as the format with no arguments, so braces in it are
            /// left as they are.
            /// </summary>
            public void TraceError(Exception exception) => Write("ERROR", exception, exception?.Message, null);

            private void Write(string level, Exception exception, string format, object[] args)
            {
                // Messages may hold JSON braces, so they are formatted only when arguments are given.
                var message = args != null && args.Length > 0 ? string.Format(format, args) : format;
                // Only the exception's type name and message are added; the stack trace and inner
                // exceptions are not written.
                if (exception != null)
                {
                    message += $" ({exception.GetType().Name}: {exception.Message})";
                }

                // The time is local, with milliseconds. Only Environment.NewLine is replaced, so
                // on Windows "a\r\nb" becomes "a b" but a lone "\n" stays.
                Trace.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {m_className}: {message.Replace(Environment.NewLine, " ")}");
            }
        }
    }
}
