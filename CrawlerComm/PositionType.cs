namespace VALNOTRA.CrawlerComm
{
    /// <summary>
    /// 广告位置类型（日志中 1 左, 2 顶, 3 右）
    /// </summary>
    public enum PositionType
    {
        Left = 1,
        Head = 2,
        Right = 3,
        BrandPromotion = 4,
        organic = 5,
        ad = 6
    }
}
