using System;
using System.IO;

namespace BelnoBex.Utils
{
    /// <summary>
    /// Writes the program's log file under the user's local application data folder.
    /// </summary>
    public class LogWriter
    {
        /// <summary>
        /// The folder of the program's log, XML log and reports.
        /// </summary>
        internal static readonly string LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BelnoBex");

        private static readonly object fileLock = new object();

        /// <summary>
        /// Appends a timestamped line to the log file; the UI thread and the reset thread write at once.
        /// </summary>
        public void AddEntry(string message)
        {
            lock (fileLock)
            {
                Directory.CreateDirectory(LogFolder);
                File.AppendAllText(Path.Combine(LogFolder, "BelnoBex.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
            }
        }
    }
}
