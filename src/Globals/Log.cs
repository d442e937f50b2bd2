using System;
using System.Diagnostics;

namespace QuaneRen.Globals
{
    /// <summary>
    /// Writes one line per call through <see cref="Trace"/>: message type, log info, exception.
    /// </summary>
    public static class Log
    {
        /// <summary>Kind of a logged message.</summary>
        public enum MessageType
        {
            Information,
            Warning,
            Error,
            FatalError,
            Permission,
            AccessViolation
        }

        /// <summary>Logs an exception as an error without log info.</summary>
        public static void Write(Exception e)
        {
            Write(e, MessageType.Error, null);
        }

        /// <summary>Logs an exception as an error with the given log info (may be null).</summary>
        public static void Write(Exception e, object logInfo)
        {
            Write(e, MessageType.Error, logInfo);
        }

        /// <summary>Logs an exception with the given message type and log info (may be null).</summary>
        public static void Write(Exception e, MessageType messageType, object logInfo)
        {
            string info = (logInfo == null) ? "-" : logInfo.ToString();
            string error = (e == null) ? "-" : e.GetType().FullName + ": " + e.Message;
            Trace.WriteLine(String.Format("[{0}] {1} {2}", messageType, info, error));
        }
    }
}
