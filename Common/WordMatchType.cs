namespace VALNOTRA.Common
{
    /// <summary>
    /// 关键词匹配模式（与本地库中的取值一致）
    /// </summary>
    public enum WordMatchType
    {
        PlainMatch = 1,         //广泛匹配
        ModifiedMatch = 2,      //短语匹配（同义包含）
        ExactMatch = 3,         //精确匹配
        Precise = 4,            //短语匹配（精确包含）
        Recommend = 5           //短语匹配（核心包含）
    }
}
