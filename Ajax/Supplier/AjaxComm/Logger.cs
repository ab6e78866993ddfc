/*
 * A lazily built singleton that appends formatted error entries to a dated log file under the
 * user's local application data folder. The private constructor builds the path, creates the
 * folder and opens one static TextWriterTraceListener. The WriteLog overloads turn exceptions into
 * title and message text, then pass them to the three-argument WriteLog, which flushes after each
 * entry. The file date is fixed when the instance is built. ClearInstance disposes the listener
 * and clears the instance, so the next Instance read creates a new listener and a file named for
 * the date at that moment.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Configuration;
using System.IO;

namespace VALNOTRA.Ajax.Supplier.AjaxComm
{
    internal class Logger
    {
        private readonly string _logDirectory;
        private readonly string _logFile;
        /// <summary>
        /// Static, so it outlives the instance; ClearInstance disposes it, and the next constructor
        /// replaces it.
        /// </summary>
        private static TextWriterTraceListener _logListeners;
        private static Logger _instance = null;
        private static readonly object LockObj = new object();

        /// <summary>
        /// 构造方法
        /// </summary>
        private Logger()
        {
            _logDirectory = string.Format("{0}/AjaxRequestLog/", GetLogPath());
            // The yyyyMMdd date comes from DateTime.Now once, here, so an instance kept past
            // midnight keeps writing to the earlier day's file.
            _logFile = string.Format("{0}/ErrorLog_{1:yyyyMMdd}.log", _logDirectory, DateTime.Now);
            if (!Directory.Exists(_logDirectory))
            {
                Directory.CreateDirectory(_logDirectory);
            }
            _logListeners = new TextWriterTraceListener(_logFile);
        }

        /// <summary>
        /// 实例化一个日志操作接口对象
        /// </summary>
        public static Logger Instance
        {
            get
            {
                // This is double-checked locking. The outer test skips the lock once the instance
                // exists. The inner test stops two threads that both saw null from each building a
                // Logger and opening a listener.
                if (_instance == null)
                {
                    lock (LockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new Logger();
                        }
                    }
                }
                return _instance;
            }
        }

        public static void ClearInstance()
        {
            if (_logListeners != null)
            {
                _logListeners.Dispose();
            }
            _instance = null;
        }

        /// <summary>
        /// 记录异常
        /// </summary>
        /// <param name="ex"></param>
        public void WriteLog(Exception ex)
        {
            WriteLog("Error", "Message:\r\n" + ex.Message + "StackTrace:\r\n" + ex.StackTrace, EventLogEntryType.Error);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="title"></param>
        /// <param name="ex"></param>
        public void WriteLog(string title, Exception ex)
        {
            WriteLog(title, "Message:\r\n" + ex.Message + "StackTrace:\r\n" + ex.StackTrace, EventLogEntryType.Error);
        }

        public void WriteLog(string title, string message, EventLogEntryType logtype)
        {
            // Any failure while formatting or writing goes to Trace instead of being thrown, so
            // logging cannot break the caller.
            try
            {
                StringBuilder logContent = new StringBuilder();
                logContent.AppendLine(string.Format("DateTime:{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now));
                logContent.AppendLine(string.Format("ErrorType:{0}", logtype));
                logContent.AppendLine(string.Format("Title:{0}", title));
                logContent.AppendLine(string.Format("Message:{0}", message));
                _logListeners.WriteLine(logContent.ToString());
                _logListeners.Flush();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        internal static string GetLogPath()
        {
            // The configured app setting is joined under LocalApplicationData; the constructor
            // then adds the AjaxRequestLog subfolder under this path.
            var logPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                ConfigurationManager.AppSettings["BaiduAutoBidLog"]);

            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }
            return logPath;
        }
    }
}
