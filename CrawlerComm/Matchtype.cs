namespace VALNOTRA.CrawlerComm
{
    /// <summary>
    /// 域名匹配方式：Accurate 精确匹配指定域名，Extensive 也按子域名、包含关系匹配
    /// </summary>
    public enum Matchtype
    {
        Accurate,
        Extensive
    }
}
