namespace VALNOTRA.Autobid.Common.KeywordModel
{
    /// <summary>
    /// 关键词当前排名信息，用于批量更新任务中关键词的排名
    /// </summary>
    public class CurrentPositionInfo
    {
        /// <summary>
        /// 本地关键词ID
        /// </summary>
        public long KeywordId { get; set; }

        /// <summary>
        /// 排名类型
        /// </summary>
        public int PositionType { get; set; }

        /// <summary>
        /// 当前排名
        /// </summary>
        public int CurrentPosition { get; set; }

        /// <summary>
        /// 前后竞争域名
        /// </summary>
        public string[] CompetitorDomain { get; set; }

        /// <summary>
        /// 搜索结果的广告在整体结果中的占比情况
        /// </summary>
        public int[] AdDistribution { get; set; }

        /// <summary>
        /// 电脑端原始出价
        /// </summary>
        public float PcOriginalPrice { get; set; }

        /// <summary>
        /// 竞价状态
        /// </summary>
        public AutoBidKeywordStatus Status { get; set; }

        /// <summary>
        /// 电脑端前后竞争域名
        /// </summary>
        public string[] PcCompetitorDomain { get; set; }

        /// <summary>
        /// 电脑端搜索结果的广告在整体结果中的占比情况
        /// </summary>
        public int[] PcAdDistribution { get; set; }
    }
}
