using System;
using System.Collections.Generic;

namespace VALNOTRA.Autobid.Common.KeywordModel
{
    /// <summary>
    /// 出价日志，进行关键词出价之后，保存一次最新出价记录到日志表中
    /// </summary>
    public class AutoBidLog
    {
        /// <summary>
        /// 当前任务ID
        /// </summary>
        public int TaskId { get; set; }

        /// <summary>
        /// 本地关键词ID
        /// </summary>
        public long KeywordId { get; set; }

        /// <summary>
        /// 出价状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 当前出价，文件夹出价中该值可能和预期出价不一致
        /// </summary>
        public float Price { get; set; }

        /// <summary>
        /// 预期出价，实际出价可能和该值不一致
        /// </summary>
        public float NewBid { get; set; }

        /// <summary>
        /// 当前排名
        /// </summary>
        public int CurrentPosition { get; set; }

        /// <summary>
        /// 目标排名
        /// </summary>
        public int TargetPosition { get; set; }

        /// <summary>
        /// 出价时间，通容易和出价开始时间混淆，该参数能精确显示当前关键词的出价时间
        /// </summary>
        public DateTime CreateDateTime { get; set; }
        public string[] BeforeNextDomain { get; set; }
        public List<int> GroupPosition = new List<int>();
        /// <summary>
        /// 电脑端搜索结果的广告在整体结果中的占比情况
        /// </summary>
        public int[] PcAdDistribution { get; set; }
        /// <summary>
        /// 手机端搜索结果的广告在整体结果中的占比情况
        /// </summary>
        public int[] MobiAdDistribution { get; set; }
        /// <summary>
        /// 如果存在Pc和Mob的混合排名，则为-1
        /// </summary>
        public int PositionType = -1;

    }
}
