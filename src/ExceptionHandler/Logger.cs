using System;
using System.IO;

namespace taltaVel.ExceptionHandler
{
    /// <summary>
    /// The shared log handler. Each entry becomes one timestamped line, with its level, its
    /// message and the exception's text where one is given, appended to CeeWriter.log in the temp
    /// folder.
    /// </summary>
    public class Logger
    {
        private static Logger m_instance = new Logger();
        private static object m_writeLock = new object();
        private string m_logFilePath;

        private Logger()
        {
            this.m_logFilePath = Path.Combine(Path.GetTempPath(), "CeeWriter.log");
        }

        /// <summary>
        /// Gets the shared log handler.
        /// </summary>
        /// <returns></returns>
        public static Logger GetLogHandler()
        {
            return m_instance;
        }

        /// <summary>
        /// Logs an information message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void LogInfo(string message)
        {
            this.WriteEntry("INFO", message, null);
        }

        /// <summary>
        /// Logs an information message with the exception that caused it.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The exception.</param>
        public void LogInfo(string message, Exception ex)
        {
            this.WriteEntry("INFO", message, ex);
        }

        /// <summary>
        /// Logs an error message with the exception that caused it.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The exception.</param>
        public void LogError(string message, Exception ex)
        {
            this.WriteEntry("ERROR", message, ex);
        }

        /// <summary>
        /// Appends one line. The worker thread and the uploader's output callbacks log at the
        /// same time, so the write is locked.
        /// </summary>
        private void WriteEntry(string level, string message, Exception ex)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
            if (ex != null)
            {
                line += " | " + ex.ToString();
            }
            lock (m_writeLock)
            {
                File.AppendAllText(this.m_logFilePath, line + Environment.NewLine);
            }
        }
    }
}
