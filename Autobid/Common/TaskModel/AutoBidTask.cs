/*
 * Holds the settings and run state of one scheduled bid task: region, device, desired positions
 * and price caps per side, strategies, forbidden-keyword filter, schedule, group bidding, minimum
 * price and precision. StartAutoBid sets the status to Bidding and replaces Summary with a fresh
 * AutoBidSummary that receives the keywords; EndAutoBid sets the status back to Original and ends
 * that summary. EndAutoBid therefore needs a Summary, normally from StartAutoBid, or it throws a
 * NullReferenceException. CheckIsBannedWord applies the forbidden-keyword list to one keyword
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNOTRA.Autobid.Common.KeywordModel;

namespace VALNOTRA.Autobid.Common.TaskModel
{
    /// <summary>
    /// 定时出价任务
    /// </summary>
    public class AutoBidTask
    {
        /// <summary>
        /// 利用该参数恢复父地域该参数为0时的父地域ID
        /// </summary>
        int parentApiId;
        /// <summary>
        /// 任务ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 任务名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 账户ID
        /// </summary>
        public long AccountId { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 最后一次运行时间
        /// </summary>
        public DateTime LastRunTime { get; set; }

        /// <summary>
        /// 当前任务状态
        /// </summary>
        public TaskModel.TaskStatus TaskStatus { get; set; }

        /// <summary>
        /// 出价方式
        /// </summary>
        public BidSpeed BidSpeed { get; set; }

        /// <summary>
        /// 父地域ID
        /// </summary>
        public int RegionParentApiId
        {
            get
            {
                if (parentApiId == -1)
                    return 0;
                return parentApiId;
            }
            // A value of -1 is stored as 0, so reading back after setting -1 gives 0; any other
            // value, for example 5, is stored and returned as is.
            set
            {
                if (value == -1)
                    this.parentApiId = 0;
                else this.parentApiId = value;
            }
        }
        /// <summary>
        /// 子地域ID
        /// </summary>
        public int RegionChildAjaxId { get; set; }

        /// <summary>
        /// 出价设备
        /// </summary>
        public BidDevice BidDevice { get; set; }

        /// <summary>
        /// 自动出价左侧期望排名
        /// </summary>
        public int LeftDesiredPosition { get; set; }

        /// <summary>
        /// 左侧最高限价
        /// </summary>
        public float LeftMaxBid { get; set; }

        /// <summary>
        /// 自动出价顶部期望排名
        /// </summary>
        public int TopDesiredPosition { get; set; }

        /// <summary>
        /// 顶部最高限价
        /// </summary>
        public float TopMaxBid { get; set; }

        /// <summary>
        /// 自动出价右侧期望排名
        /// </summary>
        public int RightDesiredPosition { get; set; }

        /// <summary>
        /// 右侧最高限价
        /// </summary>
        public float RightMaxBid { get; set; }

        /// <summary>
        /// 价格暴涨达到设定值策略
        /// </summary>
        public StrategyOverlimitedPrice StrategyOverlimitedPrice { get; set; }

        /// <summary>
        /// 排名达到预期排名策略
        /// </summary>
        public StrategyReachedPosition StrategyReachedPosition { get; set; }

        /// <summary>
        /// 是否人工审核该出价任务，暂时保留该设置项
        /// </summary>
        public bool IsReview { get; set; }

        /// <summary>
        /// 是否启用屏蔽关键词
        /// </summary>
        public bool IsForbidKeywordFilterEnabled { get; set; }

        /// <summary>
        /// 是否在报表更新完成后显示被屏蔽的关键词
        /// </summary>
        public bool IsShowForbidKeyword { get; set; }

        /// <summary>
        /// 是否显示被屏蔽关键词的排名变化
        /// </summary>
        public bool IsShowForbidKeywordRank { get; set; }

        /// <summary>
        /// Each entry is either an exact keyword name or a fragment wrapped in square brackets,
        /// matched by CheckIsBannedWord.
        /// </summary>
        public string[] ForbidKeywords { get; set; }

        // 下面时定时任务相关设置项
        /// <summary>
        /// 是否启用定时任务
        /// </summary>
        public bool IsAutoBidScheduleEnabled { get; set; }

        /// <summary>
        /// 是否在账户异常时暂停定时任务
        /// </summary>
        public bool IsStopAccountException { get; set; }

        /// <summary>
        /// 定时任务间隔时间
        /// </summary>
        public int IntervalMinuteTime { get; set; }

        /// <summary>
        /// 定时任务执行次数
        /// </summary>
        public int CycleTimes { get; set; }

        /// <summary>
        /// 定时任务启动时间
        /// </summary>
        public DateTime ScheduleStartTime { get; set; }

        /// <summary>
        /// 定时任务执行结束时间
        /// </summary>
        public DateTime ScheduleEndTime { get; set; }

        /// <summary>
        /// 定时任务插入类型，立即执行还是延后执行
        /// </summary>
        public TaskScheduleType TaskScheduleType { get; set; }

        /// <summary>
        /// 当前任务的汇总信息
        /// </summary>
        public AutoBidSummary Summary { get; set; }
        
        /// <summary>
        /// 是否开启组出价
        /// </summary>
        public bool IsGroupAutoBidEnabled { get; set; }

        public GroupBidType GroupBidType { get; set; }

        /// <summary>
        /// 调整价格时的出价依据域名
        /// </summary>
        public string[] GroupDomain { get; set; }

        /// <summary>
        /// Each call replaces Summary, so the summary of an earlier run is no longer referenced by
        /// this task.
        /// </summary>
        public void StartAutoBid(IEnumerable<AutoBidKeyword> words)
        {
            this.TaskStatus = TaskModel.TaskStatus.Bidding;
            Summary = new AutoBidSummary(this);
            Summary.StartAutoBid(words);
        }

        public void EndAutoBid()
        {
            this.TaskStatus = TaskModel.TaskStatus.Original;
            Summary.EndAutoBid();
        }

        /// <summary>
        /// Returns false unless the filter is enabled and the list has at least one entry; a null
        /// list counts as empty. Bracketed entries match any name containing the text between the
        /// brackets, other entries need an exact, case-sensitive match. For example [cheap] matches
        /// cheap flights, while cheap matches only cheap.
        /// </summary>
        public bool CheckIsBannedWord(string name)
        {
            if (IsForbidKeywordFilterEnabled && ForbidKeywords != null && ForbidKeywords.Any())
            {
                foreach (var item in ForbidKeywords)
                {
                    if (item.StartsWith("[") && item.EndsWith("]"))
                    {
                        // TrimStart and TrimEnd strip every leading and trailing bracket, so [[x]]
                        // matches by x, and [] strips to an empty string, which every name
                        // contains.
                        if (name.Contains(item.TrimStart('[').TrimEnd(']')))
                        {
                            return true;
                        }

                    }
                    else
                    {
                        if (name.Equals(item))
                            return true;
                    }
                }
            }
            return false;
        }

        public bool IsMinPriceEnable { get; set; }
        public float MinPrice { get; set; }
        public bool IsAssignPrecisionEnable { get; set; }
        /// <summary>
        /// 出价精度
        /// </summary>
        public float AssignedPrecision { get; set; }
    }
}
