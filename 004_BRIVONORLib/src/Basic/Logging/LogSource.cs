using System;
using System.IO;

namespace BRIVONOR.Lib.Basic.Logging
{
    public enum LogLevel
    {
        Error,
    }

    /// <summary>
    /// Hands out one writer per class; every writer writes to the standard error stream.
    /// </summary>
    public static class LogSource
    {
        public static LogWriter GetWriter(Type source)
        {
            return new LogWriter(source.Name);
        }
    }

    /// <summary>
    /// Writes one timestamped line per message, naming its level and the class that wrote it.
    /// </summary>
    public class LogWriter
    {
        private readonly string mSource;

        internal LogWriter(string source)
        {
            mSource = source;
        }

        public void Write(LogLevel level, string format, params object[] args)
        {
            string message = args.Length == 0 ? format : string.Format(format, args);
            TextWriter output = Console.Error;
            lock (output)
            {
                output.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}", DateTime.Now, level, mSource, message);
                output.Flush();
            }
        }
    }
}
