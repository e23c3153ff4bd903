/*
 * Appends timestamped, typed lines to one log file beside the program through a single shared
 * writer, and a lock keeps concurrent appends from interleaving.
 */
using System;
using System.IO;

namespace MelviRix.Log
{
    public enum EventLogEntryType
    {
        Error,
        Warning,
        Information
    }

    /// <summary>
    /// Appends dated lines to MelviRix.log beside the program.
    /// </summary>
    public class LogWriter
    {
        /// <summary>
        /// Created once, when the class is first used.
        /// </summary>
        public static LogWriter Instance { get; } = new LogWriter();

        private readonly string logFilePath = Path.Combine(AppContext.BaseDirectory, "MelviRix.log");
        private readonly object writeLock = new object();

        public void WriteToLog(Exception ex)
        {
            // Logs the exception's full text, including its stack trace, as an Error line.
            WriteToLog(EventLogEntryType.Error, ex.ToString());
        }

        public void WriteToLog(EventLogEntryType type, string message)
        {
            lock (writeLock)
            {
                // Each line holds the local date and time to the second, the type name and the
                // message.
                File.AppendAllText(logFilePath, string.Format("{0:yyyy/MM/dd HH:mm:ss} {1} {2}{3}", DateTime.Now, type, message, Environment.NewLine));
            }
        }
    }
}
