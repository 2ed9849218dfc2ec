/*
 * Appends timestamped lines, optionally followed by an exception's text, to one log file per day
 * in LogFolder. A shared lock serializes the writes, and every I/O failure is swallowed, so
 * logging never throws into callers.
 */
using System;
using System.IO;

namespace Log
{
    /// <summary>
    /// 日志工具：每天一个文件 yyyyMMdd.log，每行以时间开头
    /// </summary>
    public static class LogTool
    {
        private static readonly object locker = new object();

        /// <summary>
        /// 日志目录，由程序启动时设置；为空时不写日志
        /// </summary>
        public static string LogFolder { get; set; }

        /// <summary>
        /// 写日志
        /// </summary>
        public static void WriteLog(string msg)
        {
            WriteLog(msg, null);
        }

        /// <summary>
        /// 写日志，附带异常信息
        /// </summary>
        public static void WriteLog(string msg, Exception ex)
        {
            // Read once so a concurrent change of LogFolder cannot send parts of one entry to
            // different folders; an empty value disables logging.
            var folder = LogFolder;
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }
            // The same timestamp names the file, so an entry stamped 23:59:59.999 goes to that
            // day's file even if the append happens after midnight.
            var now = DateTime.Now;
            var text = now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + (ex == null ? "" : Environment.NewLine + ex) + Environment.NewLine;
            lock (locker)
            {
                try
                {
                    // Creates the folder on first use and does nothing when it already exists.
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, now.ToString("yyyyMMdd") + ".log"), text);
                }
                catch (Exception)
                {
                    // A log that cannot be written must not break the caller.
                }
            }
        }
    }
}
