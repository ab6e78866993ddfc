namespace VALNOTRA.CrawlerComm
{
    /// <summary>
    /// 结果页上的一条广告
    /// </summary>
    public class AdInformation
    {
        /// <summary>
        /// 位置类型
        /// </summary>
        public PositionType PostionType { get; set; }

        /// <summary>
        /// 在该位置类型中的排名，从1开始
        /// </summary>
        public int Rank { get; set; }

        /// <summary>
        /// 显示域名
        /// </summary>
        public string DisplayUrl { get; set; }

        /// <summary>
        /// 是否深度推广，1 是
        /// </summary>
        public int IsDeepLink { get; set; }
    }
}
