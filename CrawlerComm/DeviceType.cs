namespace VALNOTRA.CrawlerComm
{
    /// <summary>
    /// 爬取的搜索结果页设备
    /// </summary>
    public enum DeviceType
    {
        PC,
        Mobile
    }
}
