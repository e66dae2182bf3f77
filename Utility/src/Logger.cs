/*
 * Start opens the day's file for appending, Append writes a line only while that writer is open,
 * and Stop disposes it; all three take the same lock. The file name is fixed when Start runs, so
 * lines written after midnight still go to the file of the day Start ran.
 */
using System;
using System.IO;

namespace Misc
{
    /// <summary>
    /// Appends timestamped lines to one log file a day (yyyyMMdd.log) in FolderPath. Start
    /// returns 0, or -1 with ErrorMessage set.
    /// </summary>
    public class Logger
    {
        private readonly object m_lock = new object();
        private StreamWriter m_writer;

        public string FolderPath { get; set; }
        public string ErrorMessage { get; set; }

        public int Start()
        {
            lock (m_lock)
            {
                try
                {
                    Directory.CreateDirectory(FolderPath);
                    string path = Path.Combine(FolderPath, DateTime.Now.ToString("yyyyMMdd") + ".log");
                    // Appending keeps the lines from earlier runs on the same day.
                    m_writer = new StreamWriter(path, true);
                    m_writer.AutoFlush = true;
                }
                catch (Exception e)
                {
                    ErrorMessage = string.Format("[Logger] [Start] {0}", e.Message);
                    return -1;
                }
                return 0;
            }
        }

        public void Stop()
        {
            lock (m_lock)
            {
                if (m_writer != null)
                {
                    m_writer.Dispose();
                    m_writer = null;
                }
            }
        }

        public void Append(string message)
        {
            lock (m_lock)
            {
                // Before Start, after Stop or after a failed Start, the message is dropped
                // silently.
                if (m_writer != null)
                {
                    m_writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, message);
                }
            }
        }
    }
}
