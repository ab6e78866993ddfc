namespace VALNOTRA.CrawlerComm
{
    /// <summary>
    /// 搜索引擎
    /// </summary>
    public enum SearchEngineType
    {
        Baidu
    }
}
