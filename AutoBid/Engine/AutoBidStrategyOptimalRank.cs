/*
 * When a keyword cannot reach its target rank within its price limit, this method changes the
 * target to the rank it holds now and restarts the bid search for that rank. It picks a ceiling by
 * position type. It then takes the cheapest logged price that already reached the new target,
 * capped by that ceiling, as both the new max bid and the first bid.
 */
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.Autobid.Common.TaskModel;
using System.Linq;

namespace VALNOTRA.AutoBid.Engine
{
    /// <summary>
    /// 自动竞价策略类。
    /// </summary>
    partial class AutoBidStrategy
    {
        #region 排名最优化
        /// <summary>
        /// 排名最优化：超限价时，把意向排名改为限价内能保持的最优排名（当前排名），重新竞价。
        /// </summary>
        /// <param name="word">关键词实体。</param>
        /// <param name="positionType">organic 右侧排名，以右侧出价封顶为限价；ad 左侧/顶部排名，以当前限价为限价。</param>
        private void OptimalRankHandle(AutoBidKeyword word, CrawlerComm.PositionType positionType)
        {
            AutoBidTask autoBidTask = this.autoBid.Task;
            var target = word.BidData.MemoryDesiredPosition;
            // Organic placements are capped by the task-wide RightMaxBid; other types use the
            // keyword's own MemoryOriginalMaxBid, which is read here before it is overwritten
            // below.
            float ceiling = positionType == CrawlerComm.PositionType.organic ? autoBidTask.RightMaxBid : word.BidData.MemoryOriginalMaxBid;
            word.BidData.MemoryDesiredPosition = word.BidData.CurrentPosition;

            //达到新意向排名的最低出价
            float min = word.BidData.logs.Where(i => i.CurrentPosition <= word.BidData.MemoryDesiredPosition).DefaultIfEmpty(new AutoBidLog() { Price = 0 }).Min(i => i.Price);
            // min is the lowest logged price whose position was at least as good (numerically no
            // larger) as the new target, or 0 when no log qualifies; e.g. logs (pos 3, 1.20) and
            // (pos 5, 0.80) with target 5 and ceiling 1.00 give 0.80, while no matching log falls
            // back to 1.00.
            word.BidData.MemoryMaxBid = min != 0 && min < ceiling ? min : ceiling;
            // The original max is lowered too, so a later pass through this method with a
            // non-organic type uses the reduced ceiling.
            word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;

            this.autoBid.PrintDebugLog(string.Format("【{0}】排名最优取值{1}:{2}", word.Name, word.BidData.OriginalBid, word.BidData.MemoryOriginalMaxBid));

            word.BidData.MemoryMinBid = autoBidTask.IsMinPriceEnable ? autoBidTask.MinPrice : 0.1f;

            // Starting at the max with IsFirst set restarts the precision bisection from the new
            // upper bound.
            word.BidData.NewBid = word.BidData.MemoryMaxBid;
            word.BidData.IsFirst = true;

            this.autoBid.PrintDebugLog(string.Format("【{0}】Target:{1}->{2}", word.Name, target, word.BidData.MemoryDesiredPosition));
        }
        #endregion
    }
}
