namespace VALNOTRA.Common
{
    /// <summary>
    /// 自定义线程状态
    /// </summary>
    public enum CustomThreadStatus
    {
        Running,        //运行中
        Completed,      //正常结束
        Cancelled,      //已取消
        Faulted         //异常结束
    }
}
