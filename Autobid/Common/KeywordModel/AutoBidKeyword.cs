namespace VALNOTRA.Autobid.Common.KeywordModel
{
    /// <summary>
    /// 竞价任务中的关键词
    /// </summary>
    public class AutoBidKeyword
    {
        /// <summary>
        /// 构造关键词，出价数据为初始状态，排名类型为-1（未知）
        /// </summary>
        public AutoBidKeyword()
        {
            BidData = new BidData();
            PcCurrentPositionType = -1;
            PcOriginalPositionType = -1;
            MoblieCurrentPositionType = -1;
            MoblieOriginalPositionType = -1;
        }

        /// <summary>
        /// 任务ID
        /// </summary>
        public int TaskId { get; set; }

        /// <summary>
        /// 本地关键词ID
        /// </summary>
        public long KeywordId { get; set; }

        /// <summary>
        /// 关键词物料
        /// </summary>
        public VALNOTRAWordData Keyword { get; set; }

        /// <summary>
        /// 关键词名称
        /// </summary>
        public string Name
        {
            get { return Keyword.Name; }
        }

        /// <summary>
        /// 替换关键词，不为空时用它代替关键词搜索排名
        /// </summary>
        public string ReplaceKeyword { get; set; }

        /// <summary>
        /// 是否医疗健康类关键词
        /// </summary>
        public bool IsHealthWord { get; set; }

        /// <summary>
        /// 电脑端原始出价
        /// </summary>
        public float PcOriginalPrice { get; set; }

        /// <summary>
        /// 电脑端当前排名类型
        /// </summary>
        public int PcCurrentPositionType { get; set; }

        /// <summary>
        /// 电脑端原始排名类型
        /// </summary>
        public int PcOriginalPositionType { get; set; }

        /// <summary>
        /// 电脑端当前排名
        /// </summary>
        public int PcCurrentPosition { get; set; }

        /// <summary>
        /// 电脑端原始排名
        /// </summary>
        public int PcOriginalPosition { get; set; }

        /// <summary>
        /// 移动端当前排名类型
        /// </summary>
        public int MoblieCurrentPositionType { get; set; }

        /// <summary>
        /// 移动端原始排名类型
        /// </summary>
        public int MoblieOriginalPositionType { get; set; }

        /// <summary>
        /// 移动端当前排名
        /// </summary>
        public int MoblieCurrentPosition { get; set; }

        /// <summary>
        /// 移动端原始排名
        /// </summary>
        public int MoblieOriginalPosition { get; set; }

        /// <summary>
        /// 电脑端前后竞争域名
        /// </summary>
        public string[] PcCompetitorDomain { get; set; }

        /// <summary>
        /// 移动端前后竞争域名
        /// </summary>
        public string[] MobileCompetitorDomain { get; set; }

        /// <summary>
        /// 电脑端搜索结果的广告在整体结果中的占比情况
        /// </summary>
        public int[] PcAdDistribution { get; set; }

        /// <summary>
        /// 手机端搜索结果的广告在整体结果中的占比情况
        /// </summary>
        public int[] MobiAdDistribution { get; set; }

        /// <summary>
        /// 本次竞价的出价数据
        /// </summary>
        public BidData BidData { get; set; }
    }
}
