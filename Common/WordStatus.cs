namespace VALNOTRA.Common
{
    /// <summary>
    /// 关键词状态（ajax状态+41）
    /// </summary>
    public enum WordStatus
    {
        InvalidNotMatched = 44,     //搜索无效
        InvalidSearch = 49,         //计算机搜索无效
        MobileInvalidSearch = 50    //移动搜索无效
    }
}
