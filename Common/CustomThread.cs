/*
 * Runs one piece of work on a named background thread and reports how it ended through a callback.
 * Start sets Status to Running before launching the thread. Run then moves Status to Completed,
 * Cancelled or Faulted and invokes the callback on the worker thread. Cancel aborts the thread
 * only while Status is still Running.
 */
using System;
using System.Threading;

namespace VALNOTRA.Common
{
    /// <summary>
    /// 自定义线程：在命名的后台线程上执行工作，结束后回调告知结束方式
    /// </summary>
    public class CustomThread
    {
        private Thread _thread;
        private volatile bool _cancelled;

        /// <summary>
        /// 线程状态
        /// </summary>
        public CustomThreadStatus Status { get; private set; }

        /// <summary>
        /// 启动线程
        /// </summary>
        /// <param name="name">线程名称</param>
        /// <param name="work">工作</param>
        /// <param name="callback">结束后的回调</param>
        public static CustomThread Start(string name, Action work, Action<CustomThreadCallbackArgs> callback)
        {
            CustomThread customThread = new CustomThread();
            customThread.Status = CustomThreadStatus.Running;
            customThread._thread = new Thread(() => customThread.Run(work, callback));
            customThread._thread.Name = name;
            customThread._thread.IsBackground = true;
            customThread._thread.Start();
            return customThread;
        }

        /// <summary>
        /// 取消线程
        /// </summary>
        public void Cancel()
        {
            if (Status != CustomThreadStatus.Running)
            {
                return;
            }
            // The flag is set before Abort so Run can tell a Cancel call from an abort raised by
            // other code.
            _cancelled = true;
            _thread.Abort();
        }

        private void Run(Action work, Action<CustomThreadCallbackArgs> callback)
        {
            CustomThreadCallbackArgs args = new CustomThreadCallbackArgs();
            try
            {
                work();
                Status = CustomThreadStatus.Completed;
            }
            catch (ThreadAbortException)
            {
                // ResetAbort stops the abort from being rethrown at the end of this catch, so the
                // status update and the callback below still run.
                Thread.ResetAbort();
                args.IsCancelled = _cancelled;
                Status = CustomThreadStatus.Cancelled;
            }
            catch (Exception ex)
            {
                args.Exception = ex;
                Status = CustomThreadStatus.Faulted;
            }

            // The callback runs on the worker thread after Status is final; an exception thrown by
            // the callback is not caught here.
            if (callback != null)
            {
                callback(args);
            }
        }
    }
}
