using System;

namespace VALNOTRA.Common
{
    /// <summary>
    /// 自定义线程结束时回调的参数
    /// </summary>
    public class CustomThreadCallbackArgs
    {
        /// <summary>
        /// 是否被取消
        /// </summary>
        public bool IsCancelled { get; set; }

        /// <summary>
        /// 工作中抛出的异常，正常结束时为null
        /// </summary>
        public Exception Exception { get; set; }
    }
}
