using VALNOTRA.Common;

namespace VALNOTRA.Autobid.Common
{
    /// <summary>
    /// 关键词数据
    /// </summary>
    public class VALNOTRAWordData
    {
        /// <summary>
        /// 关键词ID
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// 关键词
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 所属单元ID
        /// </summary>
        public long ParentID { get; set; }

        /// <summary>
        /// 所属计划ID
        /// </summary>
        public long PlanID { get; set; }

        /// <summary>
        /// 所属计划名称
        /// </summary>
        public string PlanName { get; set; }

        /// <summary>
        /// 所属单元名称
        /// </summary>
        public string UnitName { get; set; }

        /// <summary>
        /// 关键词状态
        /// </summary>
        public WordStatus Status { get; set; }

        /// <summary>
        /// 匹配模式
        /// </summary>
        public WordMatchType MatchType { get; set; }

        /// <summary>
        /// 电脑端访问URL
        /// </summary>
        public string PcLinkUrl { get; set; }

        /// <summary>
        /// 电脑端质量度
        /// </summary>
        public int PcQScore { get; set; }

        /// <summary>
        /// 移动端质量度
        /// </summary>
        public int MQScore { get; set; }

        /// <summary>
        /// 出价（电脑端价格）
        /// </summary>
        public float Price { get; set; }

        /// <summary>
        /// 所属计划的移动出价比例
        /// </summary>
        public float MPriceFactor { get; set; }

        /// <summary>
        /// 展现量
        /// </summary>
        public int Impressions { get; set; }

        /// <summary>
        /// 点击量
        /// </summary>
        public int Clicks { get; set; }

        /// <summary>
        /// 转化量
        /// </summary>
        public int Conversions { get; set; }

        /// <summary>
        /// 消费
        /// </summary>
        public float TotalCost { get; set; }
    }
}
