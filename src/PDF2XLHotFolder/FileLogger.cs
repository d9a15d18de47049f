/*
 * Appends timestamped lines to log.txt in the given folder. When the file reaches maxSize bytes,
 * it is renamed to a timestamped .old file so the next write starts a new log.txt.
 */
using System;
using System.IO;

namespace PDF2XLHotFolder
{
    public class FileLogger : HotFinder.LogBase
    {
        private readonly string logPath;
        /// <summary>
        /// Colons are replaced with dashes before this is used in a file name.
        /// </summary>
        internal const string DATE_TIME_FORMAT = "yyyy-MM-dd_HH:mm:ss";

        /// <summary>
        /// Size in bytes at which log.txt is rolled over; set from the constructor's maxSize.
        /// </summary>
        private readonly long maxSize = 1048576;

        public FileLogger(string logPath, long maxSize)
        {
            this.logPath = logPath;
            this.maxSize = maxSize;
        }

        public string FolderPath
        {
            get
            {
                return logPath;
            }
        }

        public override void Log(string message)
        {
            // Any exception, including one from the rename, is swallowed, so Log never throws to
            // its caller.
            try
            {
                string LogFileName = Path.Combine(logPath, "log.txt");
                // Append creates the file if it is missing and writes at its end.
                FileStream fs = new FileStream(LogFileName, FileMode.Append);
                StreamWriter sw = new StreamWriter(fs);
                sw.Write("[");
                sw.Write(DateTime.Now.ToString("G"));
                sw.Write("] ");
                sw.WriteLine(message);
                sw.Close();
                fs.Close();
                fs.Dispose();
                FileInfo fi = new FileInfo(LogFileName);
                // The size is checked after writing, so the line that crosses the limit ends up in
                // the renamed file.
                if (fi.Length >= maxSize)
                {
                    string NewName = Path.Combine(logPath, string.Format("log_{0}.old", DateTime.Now.ToString(DATE_TIME_FORMAT).Replace(':', '-')));
                    File.Move(LogFileName, NewName);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
