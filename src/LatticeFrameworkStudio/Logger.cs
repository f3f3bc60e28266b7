/*
 * Writes each log line to standard error as the local time in the "u" sortable pattern, the
 * level's enum name and the message. Write and WriteLine do exactly what WriteLog does.
 */
using System;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// Writes the program's log lines, with their level, to the standard error stream.
    /// </summary>
    internal class Logger
    {
        public enum LogLevel
        {
            Error,
            Info,
            Debug
        }

        private static readonly Logger instance = new Logger();

        public static Logger Instance
        {
            get { return instance; }
        }

        public void Write(string message, LogLevel level)
        {
            this.WriteLog(message, level);
        }

        public void WriteLine(string message, LogLevel level)
        {
            this.WriteLog(message, level);
        }

        public void WriteLog(string message, LogLevel level)
        {
            Console.Error.WriteLine("{0:u} {1}: {2}", DateTime.Now, level, message);
        }
    }
}
