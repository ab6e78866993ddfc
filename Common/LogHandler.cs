/*
 * Appends timestamped entries to a file named after the logger and the current day, e.g. a logger
 * named AutoBid writes to AutoBid_ plus the eight-digit date plus .log under Logger.GetLogPath().
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using VALNOTRA.Ajax.Supplier.AjaxComm;

namespace VALNOTRA.Common
{
    /// <summary>
    /// 日志记录器：追加写入日志目录下以名称和日期命名的文件
    /// </summary>
    public class LogHandler
    {
        private readonly string _name;
        /// <summary>
        /// The lock belongs to this instance, so only writes through this same logger are
        /// serialized.
        /// </summary>
        private readonly object _lockObj = new object();

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="name">日志名称</param>
        public LogHandler(string name)
        {
            _name = name;
        }

        /// <summary>
        /// 记录异常
        /// </summary>
        /// <param name="ex"></param>
        public void WriteLog(Exception ex)
        {
            // ex.ToString() includes type, message and stack trace; a null ex throws here, outside
            // the try of the string overload.
            WriteLog(ex.ToString());
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="message"></param>
        public void WriteLog(string message)
        {
            try
            {
                StringBuilder logContent = new StringBuilder();
                logContent.AppendLine(string.Format("DateTime:{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                logContent.AppendLine(string.Format("Message:{0}", message));
                // The file name is computed on every write, so entries move to a new file once the
                // date changes.
                string logFile = Path.Combine(Logger.GetLogPath(), string.Format("{0}_{1:yyyyMMdd}.log", _name, DateTime.Now));
                lock (_lockObj)
                {
                    File.AppendAllText(logFile, logContent.ToString());
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, so a failing write never reaches the caller.
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }
    }
}
