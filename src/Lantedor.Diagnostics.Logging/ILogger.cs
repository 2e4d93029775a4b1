using System;

namespace Lantedor.Diagnostics.Logging
{
    /// <summary>
    ///     Writes the log entries of one class. A format is filled only when arguments are given.
    /// </summary>
    public interface ILogger
    {
        void TraceDebug(string format, params object[] args);

        void TraceDebug(Exception exception, string format, params object[] args);

        void TraceInformation(string format, params object[] args);

        void TraceInformation(Exception exception, string format, params object[] args);

        void TraceWarning(string format, params object[] args);

        void TraceWarning(Exception exception, string format, params object[] args);

        void TraceError(string format, params object[] args);

        void TraceError(Exception exception, string format, params object[] args);

        void TraceError(Exception exception);
    }
}
