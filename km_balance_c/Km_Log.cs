/*
 * Appends timestamped lines to a per-day log file in the program's startup folder. The lock
 * serializes writers across threads, and any failure is swallowed so that logging never throws
 * into callers.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace km_balance_c
{
    /// <summary>
    /// 日志: 程序目录下 yyyyMMdd.log
    /// </summary>
    public static class Km_Log
    {
        private static readonly object locker = new object();

        public static void WriteLog(string msg)
        {
            try
            {
                lock (locker)
                {
                    string file = Path.Combine(Application.StartupPath, DateTime.Now.ToString("yyyyMMdd") + ".log");
                    File.AppendAllText(file, DateTime.Now.ToString("HH:mm:ss.fff") + " " + msg + Environment.NewLine);
                }
            }
            catch
            {
            }
        }

        public static void WriteLog(string title, string msg, Exception ex)
        {
            // Joins title, message, exception message and stack trace; a null ex logs only title
            // and msg.
            WriteLog(title + " " + msg + (ex == null ? "" : " " + ex.Message + Environment.NewLine + ex.StackTrace));
        }
    }
}
