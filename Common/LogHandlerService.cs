/*
 * Keeps one shared LogHandler per name in a dictionary guarded by a lock on the dictionary itself.
 * DefaultLogger creates the AutoBid logger on first use. Other names must be registered with
 * RegisterLogger before GetLogger returns them; until then GetLogger returns null.
 */
using System.Collections.Generic;

namespace VALNOTRA.Common
{
    /// <summary>
    /// 日志服务：按名称管理日志记录器
    /// </summary>
    public static class LogHandlerService
    {
        private const string DefaultLoggerName = "AutoBid";
        /// <summary>
        /// Sharing one instance per name also means callers share that logger's write lock.
        /// </summary>
        private static readonly Dictionary<string, LogHandler> _loggers = new Dictionary<string, LogHandler>();

        /// <summary>
        /// 默认日志记录器
        /// </summary>
        public static LogHandler DefaultLogger
        {
            get
            {
                lock (_loggers)
                {
                    if (!_loggers.ContainsKey(DefaultLoggerName))
                    {
                        _loggers.Add(DefaultLoggerName, new LogHandler(DefaultLoggerName));
                    }
                    return _loggers[DefaultLoggerName];
                }
            }
        }

        /// <summary>
        /// 取已注册的日志记录器，未注册时返回null
        /// </summary>
        /// <param name="name">日志名称</param>
        public static LogHandler GetLogger(string name)
        {
            // A null name makes TryGetValue throw ArgumentNullException.
            lock (_loggers)
            {
                LogHandler logger;
                _loggers.TryGetValue(name, out logger);
                return logger;
            }
        }

        /// <summary>
        /// 注册日志记录器
        /// </summary>
        /// <param name="name">日志名称</param>
        public static void RegisterLogger(string name)
        {
            lock (_loggers)
            {
                // Registering a name twice keeps the first logger.
                if (!_loggers.ContainsKey(name))
                {
                    _loggers.Add(name, new LogHandler(name));
                }
            }
        }
    }
}
