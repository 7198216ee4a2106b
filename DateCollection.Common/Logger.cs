/*
 * Keeps one process-wide Logger that appends a line per call to DataCollector.log in
 * FileUtil.DataFolder, creating the folder first and stamping each line with the client id set
 * last.
 */
using System;
using System.IO;

namespace DateCollection.Common
{
    /// <summary>
    /// Appends timestamped lines with level and client id to the log file in the data folder.
    /// </summary>
    public sealed class Logger
    {
        private static readonly Logger _instance = new Logger();
        private readonly object _lock = new object();
        private string _clientID = string.Empty;

        private Logger()
        {
        }

        public static Logger Instance => _instance;

        public static string LogFilePath => Path.Combine(FileUtil.DataFolder, "DataCollector.log");

        public void SetClientID(string clientID)
        {
            _clientID = clientID;
        }

        public void WriteLog(ErrorLevel errorLevel, string message)
        {
            // The lock only orders threads of this process; it does not hold back another process
            // appending to the same file.
            lock (_lock)
            {
                Directory.CreateDirectory(FileUtil.DataFolder);
                File.AppendAllText(LogFilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}{4}", DateTime.Now, errorLevel, _clientID, message, Environment.NewLine));
            }
        }
    }
}
