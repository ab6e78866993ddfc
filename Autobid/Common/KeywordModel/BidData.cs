using System;
using System.Collections.Generic;

namespace VALNOTRA.Autobid.Common.KeywordModel
{
    /// <summary>
    /// 关键词一次竞价过程中的出价数据，价格均为出价设备上的价格
    /// </summary>
    public class BidData
    {
        /// <summary>
        /// 构造初始出价数据
        /// </summary>
        public BidData()
        {
            OriginalPositionType = -1;
            NendSecondComputeLastPric = -1;
            IsFirst = true;
            DetailInfoCode = DetailInfo.Nomal;
            logs = new List<AutoBidLog>();
            lastLogs = new List<AutoBidLog>();
            GroupPosition = new List<int>();
        }

        /// <summary>
        /// 竞价状态
        /// </summary>
        public AutoBidKeywordStatus Status { get; set; }

        /// <summary>
        /// 是否正在竞价中（已进入爬虫、计算或上传）
        /// </summary>
        public bool Running { get; set; }

        /// <summary>
        /// 下次进入竞价的时间，为空时立即进入
        /// </summary>
        public DateTime? RunTime { get; set; }

        /// <summary>
        /// 复查状态
        /// </summary>
        public ReviewStatus ReviewStatus { get; set; }

        /// <summary>
        /// 详细信息代码
        /// </summary>
        public DetailInfo DetailInfoCode { get; set; }

        /// <summary>
        /// 详细信息
        /// </summary>
        public string DetailInfoMsg { get; set; }

        /// <summary>
        /// 开始竞价时的原始出价
        /// </summary>
        public float OriginalBid { get; set; }

        /// <summary>
        /// 当前出价
        /// </summary>
        public float BidPric { get; set; }

        /// <summary>
        /// 新计算出的出价
        /// </summary>
        public float NewBid { get; set; }

        /// <summary>
        /// 当前最高限价
        /// </summary>
        public float MemoryMaxBid { get; set; }

        /// <summary>
        /// 当前最低限价
        /// </summary>
        public float MemoryMinBid { get; set; }

        /// <summary>
        /// 原始最高限价
        /// </summary>
        public float MemoryOriginalMaxBid { get; set; }

        /// <summary>
        /// 原始最低限价
        /// </summary>
        public float MemoryOriginalMinBid { get; set; }

        /// <summary>
        /// 当前目标排名（右侧排名加10）
        /// </summary>
        public int MemoryDesiredPosition { get; set; }

        /// <summary>
        /// 改为最优排名之前的目标排名
        /// </summary>
        public int OriginalDesiredPosition { get; set; }

        /// <summary>
        /// 当前排名（右侧排名加10）
        /// </summary>
        public int CurrentPosition { get; set; }

        /// <summary>
        /// 当前排名类型，1 左，2 顶，3 右，-1 无
        /// </summary>
        public int PositionType { get; set; }

        /// <summary>
        /// 开始竞价时的排名
        /// </summary>
        public int OriginalPosition { get; set; }

        /// <summary>
        /// 开始竞价时的排名类型，-1 表示尚未取得
        /// </summary>
        public int OriginalPositionType { get; set; }

        /// <summary>
        /// 开始竞价时的前后竞争域名
        /// </summary>
        public string[] OriginalBeforeNextDomain { get; set; }

        /// <summary>
        /// 集团中其它账户占据的排名
        /// </summary>
        public List<int> GroupPosition { get; set; }

        /// <summary>
        /// 出价精度
        /// </summary>
        public decimal Precesion { get; set; }

        /// <summary>
        /// 是否首次进行精度范围内二分法
        /// </summary>
        public bool IsFirst { get; set; }

        /// <summary>
        /// 是否需要进行第二次二分法计算
        /// </summary>
        public bool NendSecondCompute { get; set; }

        /// <summary>
        /// 第二次二分法计算时的出价，-1 表示无
        /// </summary>
        public float NendSecondComputeLastPric { get; set; }

        /// <summary>
        /// 第二次二分法计算时的排名
        /// </summary>
        public int NendSecondComputePosition { get; set; }

        /// <summary>
        /// 价格已上传，等待CPC价格生效
        /// </summary>
        public bool IsCPCWaiting { get; set; }

        /// <summary>
        /// 排名接口无展现的重试次数
        /// </summary>
        public int ApiNoShowTryTimes { get; set; }

        /// <summary>
        /// 本轮竞价日志
        /// </summary>
        public List<AutoBidLog> logs { get; set; }

        /// <summary>
        /// 复查前一轮的竞价日志
        /// </summary>
        public List<AutoBidLog> lastLogs { get; set; }
    }
}
