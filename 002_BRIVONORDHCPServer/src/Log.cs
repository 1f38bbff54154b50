/*
 * Broadcasts log messages through a static event, so any subscriber, such as a console writer,
 * receives them; with no subscriber, an entry is dropped.
 */
using System;

namespace BRIVONOR.DHCPServer
{
    public class Log
    {
        public delegate void LogWrittenEvent(String message, Severity severity);

        public enum Severity
        {
            Developer,
            Note,
            Warning,
            Error,
            Failure
        }

        public static event LogWrittenEvent LogWritten;

        public static void WriteEntry(String message, Severity severity)
        {
            if (LogWritten != null)
            {
                LogWritten(message, severity);
            }
        }

        /// <summary>
        /// Appends the description on a new line after the message, then sends both as one entry.
        /// </summary>
        public static void WriteEntry(String message, Severity severity, String description)
        {
            message += Environment.NewLine;
            message += description;

            if (LogWritten != null)
            {
                LogWritten(message, severity);
            }
        }
    }
}
