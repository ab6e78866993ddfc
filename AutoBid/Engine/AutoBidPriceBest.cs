/*
 * Searches, for each keyword id, for the lowest bid price that still reaches the target position.
 * It does this by bisecting between the cheapest observed price that hit the target and the
 * highest price that missed it. Callers pass each observed price and position to GetBestPrice,
 * which logs the unit and then lets SearchBestPrice update the working bracket. The result is
 * either Continue with the next price to try, or Succeed or Fail, after which all state for that
 * word is dropped. Three dictionaries keyed by word id share one lock, and Remove clears them to
 * abandon a search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KeywordModel = VALNOTRA.Autobid.Common.KeywordModel;
namespace VALNOTRA.AutoBid.Engine
{
    internal class AutoBidPriceBest
    {
         
        /// <summary>
        ///  key=wordId,value=历史出价和排名记录
        /// </summary>
        Dictionary<long, List<BidUnit>> HistoryBid = new Dictionary<long, List<BidUnit>>();
        /// <summary>
        /// Holds every unit received for a word, in arrival order. It is only trimmed when the
        /// search ends: Fail results read its first entry, and Succeed results read its latest
        /// entry at the winning price.
        /// </summary>
        Dictionary<long, List<BidUnit>> FullHistoryBid = new Dictionary<long, List<BidUnit>>();
        /// <summary>
        /// Only used inside HistoryBidLock, from SearchBestPrice, to jitter the next suggested
        /// price.
        /// </summary>
        Random random = new Random(DateTime.Now.Millisecond);
        /// <summary>
        /// The jitter range is half the unit's Precision, capped at RandomMaxValue.
        /// </summary>
        static decimal RandomPercent = 0.5M;
        static decimal RandomMaxValue = 1;
        /// <summary>
        /// Scales decimal offsets to integers for Random.Next, so the jitter has 0.001 resolution.
        /// </summary>
        static int LargerTimes = 1000;
        /// <summary>
        ///  信息收集失败次数,加载关键词时队列最后是MaxBid点，所以只有2个数据，如果超过3个数据还是没收集到更小点，就失败
        /// </summary>
        Dictionary<long, int> FailCount = new Dictionary<long, int>();
        /// <summary>
        /// Guards all three dictionaries. GetBestPrice takes it twice, so another call for the same
        /// word can run between logging a unit and searching.
        /// </summary>
        object HistoryBidLock = new object();

         
        #region  获取最优出价的方法
        /// <summary>
        /// 获取最优价格的方法
        /// </summary>
        /// <param name="unit">排名记录</param>
        public PriceBestResult GetBestPrice(BidUnit unit)
        {
            #region 初始化
            // Rounding to cents makes the equality checks later (Price == MaxBid, Price ==
            // cheapestHit.Price) compare cent values.
            unit.Price = decimal.Round(unit.Price, 2);
            unit.Precision = decimal.Round(unit.Precision, 2);
            unit.MaxBid = decimal.Round(unit.MaxBid, 2);
            unit.MinBid = decimal.Round(unit.MinBid, 2);
            #endregion
            #region 添加历史记录
            List<BidUnit> lstFullHistoryBid = null;
            lock (HistoryBidLock)
            {
                if (FullHistoryBid.TryGetValue(unit.WordId, out lstFullHistoryBid))
                {
                    lstFullHistoryBid.Add(unit);//记录历史
                }
                else
                {
                    lstFullHistoryBid = new List<BidUnit>() { unit };
                    FullHistoryBid.Add(unit.WordId, lstFullHistoryBid);
                }
            }
            #endregion
            // Runs after the unit is logged, so for a new word FullHistoryBid already has the
            // entry that the failure branches read.
            lock (HistoryBidLock) return SearchBestPrice(unit);

        }
        /// <summary>
        /// 算最优价格
        /// </summary>
        /// <param name="unit">排名记录</param>
        private PriceBestResult SearchBestPrice(BidUnit unit)
        {
            #region 初始化
            // Example: Precision 0.10 gives 0.05, scaled to 50, so Random.Next(-50, 50) yields an
            // offset from -0.050 to 0.049 (the upper bound is exclusive).
            var tempRandomPercent = unit.Precision * RandomPercent;
            decimal maxOffset = tempRandomPercent > RandomMaxValue ? RandomMaxValue : tempRandomPercent;
            var maxOffsetScaled = (int)(maxOffset * LargerTimes);
            int offsetScaled = random.Next(-maxOffsetScaled, maxOffsetScaled);
            decimal randomOffset = (decimal)offsetScaled / LargerTimes;
            PriceBestResult result = new PriceBestResult();
            if (HistoryBid.TryGetValue(unit.WordId, out _))
            {
                #region 老关键词
                #region 第一条新数据处理
                // Accepts the unit only if its price lies strictly between the cheapest price seen
                // at a better (smaller) position and the dearest price seen at a worse one.
                // Example: with (pos 3, 2.00) and (pos 8, 1.00), a unit at pos 5 for 1.50 fits,
                // but one at 2.10 does not. Equal positions count on neither side.
                if (unit.Price < HistoryBid[unit.WordId].Where(i => i.Position < unit.Position).DefaultIfEmpty(new BidUnit { Price = decimal.MaxValue }).Min(i => i.Price)
                    && unit.Price > HistoryBid[unit.WordId].Where(i => i.Position > unit.Position).DefaultIfEmpty(new BidUnit { Price = 0M }).Max(i => i.Price))
                {
                    //找最新的关键词信息
                    var lastUnit = HistoryBid[unit.WordId].Last();

                    //新加入的是MaxBid  
                    if ((unit.Price >= unit.MaxBid && unit.Position > unit.TargetPosition) || (lastUnit.Price >= unit.MaxBid && lastUnit.Position > lastUnit.TargetPosition) || (unit.Price > unit.MaxBid))
                    {
                        // Failure results report the first unit ever seen for this word, not the
                        // current one.
                        result.SuggestResult = Suggest.Fail;
                        result.Error = KeywordModel.DetailInfo.OverTheLimited;
                        //获取最后出价
                        result.Price = FullHistoryBid[unit.WordId].First().Price;
                        //获取最后排名
                        result.Position = FullHistoryBid[unit.WordId].First().Position;
                        //新加，下一位排名点击量
                        result.BeforeNextDomain = FullHistoryBid[unit.WordId].First().BeforeNextDomain;
                        HistoryBid.Remove(unit.WordId);
                        FullHistoryBid.Remove(unit.WordId);
                        FailCount.Remove(unit.WordId);
                        return result;
                    }
                    //后面调整逻辑继续找最优出价
                    else
                    {
                        HistoryBid[unit.WordId].Add(unit);
                    }
                }
                #endregion

                #region  判断是否超过失败次数
                else
                {
                    // The count starts at 0 and is checked before it is incremented, so the fourth
                    // inconsistent observation ends the search.
                    if (FailCount[unit.WordId] >= 3)
                    {
                        result.SuggestResult = Suggest.Fail;
                        result.Error = KeywordModel.DetailInfo.KeywordPositionUnstable;
                        //获取最后出价
                        result.Price = FullHistoryBid[unit.WordId].First().Price;
                        //获取最后排名
                        result.Position = FullHistoryBid[unit.WordId].First().Position;
                        //新加，下一位排名点击量
                        result.BeforeNextDomain = FullHistoryBid[unit.WordId].First().BeforeNextDomain;
                        HistoryBid.Remove(unit.WordId);
                        FullHistoryBid.Remove(unit.WordId);
                        FailCount.Remove(unit.WordId);
                        return result;

                    }
                    else
                    {
                        // Replaces the latest bracket record with the new unit instead of
                        // appending, so the contradiction does not widen the bracket.
                        FailCount[unit.WordId]++;
                        //移除最后记录
                        HistoryBid[unit.WordId].Remove(HistoryBid[unit.WordId].Last());
                        HistoryBid[unit.WordId].Add(unit);
                    }
                }
                #endregion
                #endregion
            }
            else
            {
                #region 添加新关键词
                // Sentinel record at price 0 with the worst possible position. It supplies a
                // missed price of 0 on the low side of the bracket.
                BidUnit bidUnit = new BidUnit() { WordId = unit.WordId, Position = int.MaxValue, Price = 0, Precision = unit.Precision, TargetPosition = unit.TargetPosition, MaxBid = unit.MaxBid, MinBid = unit.MinBid, BeforeNextDomain = unit.BeforeNextDomain };
                var list = new List<BidUnit>() { bidUnit, unit };
                HistoryBid.Add(unit.WordId, list);
                FailCount.Add(unit.WordId, 0);
                // Starting at MaxBid and still missing the target leaves nothing higher to try.
                if (unit.Price == unit.MaxBid && unit.Position > unit.TargetPosition)
                {
                    result.SuggestResult = Suggest.Fail;
                    result.Error = KeywordModel.DetailInfo.OverTheLimited;
                    //获取最后出价
                    result.Price = FullHistoryBid[unit.WordId].First().Price;
                    //获取最后排名
                    result.Position = FullHistoryBid[unit.WordId].First().Position;
                    //新加，下一位排名点击量
                    result.BeforeNextDomain = FullHistoryBid[unit.WordId].First().BeforeNextDomain;
                    HistoryBid.Remove(unit.WordId);
                    FullHistoryBid.Remove(unit.WordId);
                    FailCount.Remove(unit.WordId);
                    return result;
                }
                #endregion
            }
            #endregion
           
            // The Precision, MinBid and MaxBid of the latest bracket record drive the stopping and
            // clamping below.
            var last = HistoryBid[unit.WordId].Last();//获取最后的关键词信息

            // With no hit yet there is no upper bound, so the next try is MaxBid.
            if (HistoryBid[unit.WordId].All(i => i.Position > i.TargetPosition))
            {
                // If every real observation had no position at all, the bracket is reset to the
                // sentinel alone.
                if (FullHistoryBid[unit.WordId].All(i => i.Position == int.MaxValue))//只有两条极端记录，清除首个极端记录
                {
                    HistoryBid[unit.WordId].RemoveRange(1, HistoryBid[unit.WordId].Count - 1);
                }
                result.SuggestResult = Suggest.Continue;
                result.Price = unit.MaxBid;
                return result;
            }
            //获取满足排名的最小值
            var cheapestHit = HistoryBid[unit.WordId].Where(i => i.Position <= i.TargetPosition).Aggregate((a, b) => a.Price < b.Price ? a : b);
            //获取未满足排名且已经被试验过的出价中最大的值
            var maxMissedPrice = HistoryBid[unit.WordId]
                .Where(i => i.Position > i.TargetPosition)
                .Max(i => i.Price);
            //判断是否找到最优出价
            if (cheapestHit.Price - maxMissedPrice <= last.Precision)
            {
                // The bracket is narrow enough when hit minus miss is at most Precision. Example:
                // a hit at 1.20 and a miss at 1.12 with Precision 0.10 gives a gap of 0.08, so the
                // search succeeds at 1.20 unless that exceeds MaxBid.
                if (cheapestHit.Price > last.MaxBid)
                {
                    result.SuggestResult = Suggest.Continue;
                    result.Price = last.MaxBid;
                    return result;

                }
                else
                {
                    result.SuggestResult = Suggest.Succeed;
                    // Position and BeforeNextDomain come from the most recent logged unit at the
                    // winning price.
                    result.Price = Math.Round(cheapestHit.Price, 2, MidpointRounding.AwayFromZero);
                    //获取最后排名,因为找到价格为最优以后，下次加入的唯一记录就是比最优出价大且接近的，排名取最后加入的一条数据的点击
                    result.Position = FullHistoryBid[unit.WordId].Last(i => i.Price == cheapestHit.Price).Position;

                    //新加，下一位排名点击量
                    result.BeforeNextDomain = FullHistoryBid[unit.WordId].Last(i => i.Price == cheapestHit.Price).BeforeNextDomain;
                    // Every terminal branch clears all three dictionaries, so the next unit for
                    // this word starts a new search.
                    HistoryBid.Remove(unit.WordId);
                    FullHistoryBid.Remove(unit.WordId);
                    FailCount.Remove(unit.WordId);
                    return result;
                }
            }
            else
            {//继续买
                // The gap is still wider than Precision here.
                result.SuggestResult = Suggest.Continue;
                //如果最后得出的出价为minbid，并且对应为最后的排名为目标排名，那么就算低于precision，不用再调节了          
                if (last.Price<=last.MinBid&&last.Position<=last.TargetPosition)
                {
                    // The last try was already at or below MinBid and hit the target, so the
                    // search stops even though the bracket is still wide.
                    result.SuggestResult = Suggest.Succeed;
                    result.Error = KeywordModel.DetailInfo.OverTheMinLimited;
                    result.Price = last.Price;
                    //获取最后排名
                    result.Position = FullHistoryBid[unit.WordId].Last().Position;
                    //新加，下一位排名点击量
                    result.BeforeNextDomain = FullHistoryBid[unit.WordId].Last().BeforeNextDomain;
                    HistoryBid.Remove(unit.WordId);
                    FullHistoryBid.Remove(unit.WordId);
                    FailCount.Remove(unit.WordId);
                    return result;
                }
                else
                {
                    // After the first observation, the next price is the bracket midpoint plus
                    // jitter, clamped to [MinBid, MaxBid]. Example: hit 2.00 and miss 1.00 give
                    // 1.50 plus the offset. On the first observation, the price drops by the
                    // larger of 10% or one Precision step: 2.00 with Precision 0.10 gives
                    // min(1.80, 1.90) = 1.80 plus the offset.
                    result.Price = FullHistoryBid[unit.WordId].Count > 1 ? Math.Round(Math.Min(Math.Max((cheapestHit.Price + maxMissedPrice) / 2 + randomOffset, last.MinBid), last.MaxBid), 2, MidpointRounding.AwayFromZero) : Math.Round(Math.Min(Math.Max(Math.Min(last.Price * 0.9M + randomOffset, last.Price - last.Precision + randomOffset), last.MinBid), last.MaxBid), 2, MidpointRounding.AwayFromZero);
                }
                
            }
            return result;
        }
        /// <summary>
        /// 删除列表里的历史记录
        /// </summary>
        internal void Remove(long wordId)
        {
            // Deletes the word from all three dictionaries under the shared lock, and ignores ids
            // that are not present.
            lock (HistoryBidLock)
            {
                if (FullHistoryBid.Keys.Contains(wordId))
                {
                    FullHistoryBid.Remove(wordId);
                }
                if (HistoryBid.Keys.Contains(wordId))
                {
                    HistoryBid.Remove(wordId);
                }
                if (FailCount.Keys.Contains(wordId))
                {
                    FailCount.Remove(wordId);
                }
            }
        }
        #endregion
    }
}
