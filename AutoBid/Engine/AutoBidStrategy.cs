/*
 * Runs one round of automatic price adjustment for a keyword and records the outcome on its
 * BidData. ComputingBid screens out reverse words (where price and rank move the wrong way),
 * prepares the desired position and skips words already at target. It then runs the one-shot
 * precision binary searches and asks AutoBidPriceBest for prices until one has not been tried
 * before. BidPriceHandle turns the keyword state into a BidUnit, reads the engine's suggestion and
 * writes back bid, status, position and competitor data. Two per-instance collections persist
 * across calls: optimal, a keyword-ID marker used by the over-limit optimal-rank logic, and
 * checkedWordIds, which limits the already-at-target check to once per keyword.
 */
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.Autobid.Common.TaskModel;
using VALNOTRA.BaiduApiRank.Service;
using VALNOTRA.Common;
using VALNOTRA.CrawlerEngine.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNOTRA.AutoBid.Engine
{
    /// <summary>
    /// 自动竞价策略类。
    /// </summary>
    partial class AutoBidStrategy
    {
        /// <summary>
        /// 自动竞价对象。
        /// </summary>
        internal AutoBid autoBid;

        /// <summary>
        /// 当前竞价过程中已经达到的意向排名词缓存。
        /// </summary>
        Dictionary<long, int> optimal = new Dictionary<long, int>();

        /// <summary>
        /// 已检查过是否达到意向排名的关键词ID。
        /// </summary>
        private List<long> checkedWordIds = new List<long>();

        /// <summary>
        /// 自动竞价策略构造函数。
        /// </summary>
        /// <param name="autobid">自动竞价对象。</param>
        internal AutoBidStrategy(AutoBid autobid)
        {
            this.autoBid = autobid;
        }

        /// <summary>
        /// 计算价格。
        /// </summary>
        /// <param name="word">关键词实体。</param>
        internal void ComputingBid(AutoBidKeyword word)
        {
            // Any exception is written to the default logger and a debug line, then swallowed.
            // Fields already changed on word.BidData before the throw stay changed, and the word
            // is neither queued nor completed here.
            try
            {
                //逆向词
                this.autoBid.PrintLog(string.Format("【{0}】调整中", word.Keyword.Name));
                // tlog captures the word's state on entry. Each exit path sets its Status and
                // appends it, except the first-time precision-search return and an exception.
                AutoBidLog tlog = this.autoBid.BuiledLog(word);

                // The reverse check needs config flag 1 and at least one earlier log. The Count >
                // 0 test comes before TheReverseHandle because that method reads Price from the
                // last log and would fail on an empty list.
                if (VALNOTRA.Autobid.Common.Common.CommonConfigManager.InternalConfig.BidCheckTheReverse == 1 && word.BidData.logs.Count > 0 && TheReverseHandle(word))
                {
                    // TheReverseHandle has already appended its own TheRevers log, so this path
                    // leaves two entries for the round.
                    tlog.Status = (int)LogStatus.TheRevers;
                    word.BidData.logs.Add(tlog);
                    this.autoBid.PrintDebugLog(string.Format("【{0}】完成：逆向词结束竞价", word.Keyword.Name));
                    return;
                }

                // This runs before the already-at-target check, which compares CurrentPosition
                // against MemoryDesiredPosition.
                DesiredPosition.DesiredPositionHandle(this.autoBid, word);

                // The check is effective only the first time a keyword ID reaches it, because of
                // checkedWordIds. On a hit, NewBid is set to the current BidPric, so no price
                // change is proposed.
                if (AlreadyToDesiredPositionHandle(word, this.autoBid.Task)) //如果已达意向关键词
                {
                    word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                    word.BidData.NewBid = word.BidData.BidPric;
                    word.BidData.Running = false;
                    tlog.Status = (int)LogStatus.Ignore;
                    word.BidData.logs.Add(tlog);
                    this.autoBid.PrintDebugLog(string.Format("【{0}】完成：忽略达到", word.Keyword.Name));
                    this.autoBid.WordCompletedHandle(word);
                    return;
                }

                // IsFirst is cleared before the call, so the precision search runs only once per
                // setting. A true result ends the round without appending tlog. BidPriceHandle can
                // set IsFirst again to force another search.
                if (word.BidData.IsFirst) //如果首次进行精度范围内二分法
                {
                    word.BidData.IsFirst = false;
                    if (AutoBidPrecision.BinaryPrecisionHandle(word, autoBid))
                        return;
                }

                //如果上一次竞价最低价成功，则进行第二次二分法计算价格
                var log = word.BidData.logs.Where(l => l.Price == word.BidData.NendSecondComputeLastPric && word.BidData.NendSecondComputeLastPric != -1 && l.Status == (int)LogStatus.Bidding).FirstOrDefault();
                // The lookup finds a Bidding log at NendSecondComputeLastPric. A value of -1
                // disables the match. The second binary search runs only when the flag is set and
                // that price was actually bid. The flag is cleared first so it happens once, and a
                // true result is treated as a reverse word.
                if (word.BidData.NendSecondCompute && log != null)
                {
                    word.BidData.NendSecondCompute = false;
                    if (AutoBidPrecision.SecondBinaryPrecision(word, this.autoBid))//逆向词判断
                    {
                        // 返回到上一个成功竞价的价格
                        this.autoBid.BackOrginalPrice(word);
                        word.BidData.Status = AutoBidKeywordStatus.Failed;
                        word.BidData.DetailInfoCode = DetailInfo.TheReverse;
                        word.BidData.DetailInfoMsg = "逆向词";
                        word.BidData.Running = false;
                        tlog.NewBid = word.BidData.NewBid;
                        tlog.Status = (int)LogStatus.TheRevers;
                        word.BidData.logs.Add(tlog);
                        // The word is queued for upload after BackOrginalPrice and is also marked
                        // complete.
                        this.autoBid.autoBidUpload.WatingWords.Add(word);
                        this.autoBid.WordCompletedHandle(word);
                        return;
                    }
                }

                //重复计算竞价逻辑。
                while (true)
                {
                    // Each pass asks for a price. If the proposal already appears in the logs and
                    // the status is still Biding or Waiting, that price and its logged position
                    // become the input and the engine is asked again. Example: a log shows 1.2 at
                    // position 5 and the engine proposes 1.2, so BidPric becomes 1.2,
                    // CurrentPosition becomes 5, and the loop repeats. It exits on an untried
                    // price, a final status or empty logs.
                    this.BidPriceHandle(word, this.autoBid.Task, this.autoBid.priceBest);

                    List<AutoBidLog> bidlogs = word.BidData.logs;
                    if (bidlogs != null && bidlogs.Any())
                    {
                        //检测上一次的竞价出价是否日志中已经存在，存在则 "已竞过价，重新计算价格"。
                        AutoBidLog clog = bidlogs.Where(c => c.Price == word.BidData.NewBid).FirstOrDefault();

                        //如果重复出价时并且加价成功，就不再二分法计算。
                        if (clog != null && (word.BidData.Status == AutoBidKeywordStatus.Biding || word.BidData.Status == AutoBidKeywordStatus.Waiting))
                        {
                            this.autoBid.PrintDebugLog(string.Format("【{0}】NewPrice:{1}竞过价，重新计算价格", word.Keyword.Name, word.BidData.NewBid));
                            word.BidData.BidPric = word.BidData.NewBid;
                            word.BidData.CurrentPosition = clog.CurrentPosition;
                        }
                        else
                            break;
                    }
                    else
                        break;
                }

                //出价成功和无消费 赋值排名类型
                if (word.BidData.Status == AutoBidKeywordStatus.Failed || word.BidData.Status == AutoBidKeywordStatus.Succeeded)
                {
                    //获取最新排名和排名类型、竞争域名
                    var yLog = word.BidData.logs.Where(l => l.CurrentPosition > 0 && Math.Abs(l.Price - word.BidData.NewBid) < 0.001).LastOrDefault();
                    // yLog is the last log with a positive position whose price matches NewBid
                    // within 0.001, which allows for float rounding. Its rank goes into the mobile
                    // or PC fields by task device, and a non-positive PositionType is stored as 0.
                    if (yLog != null)
                    {
                        if (this.autoBid.Task.BidDevice == BidDevice.Mobile)
                        {
                            word.MoblieCurrentPositionType = yLog.PositionType > 0 ? yLog.PositionType : 0;
                            word.MoblieCurrentPosition = yLog.CurrentPosition;
                        }
                        else
                        {
                            word.PcCurrentPositionType = yLog.PositionType > 0 ? yLog.PositionType : 0;
                            word.PcCurrentPosition = yLog.CurrentPosition;

                        }
                        // The competitor domain is stored in PcCompetitorDomain for both devices.
                        // Only the ad distribution is chosen per device.
                        word.PcCompetitorDomain = yLog.BeforeNextDomain;
                        word.PcAdDistribution = this.autoBid.Task.BidDevice == BidDevice.PC ? yLog.PcAdDistribution : yLog.MobiAdDistribution;
                    }

                }

                this.autoBid.PrintDebugLog(string.Format("【{0}】Target:{1}", word.Keyword.Name, word.BidData.MemoryDesiredPosition));
                this.autoBid.PrintDebugLog(string.Format("【{0}】NewPrice:{1}；Ps:{2}", word.Keyword.Name, word.BidData.NewBid, word.BidData.Precesion));

                // tlog is completed with the final bid, target and status before the upload
                // decision, so the cancel return below still leaves it recorded.
                tlog.NewBid = word.BidData.NewBid;
                tlog.TargetPosition = word.BidData.MemoryDesiredPosition;
                tlog.Status = (int)word.BidData.Status;
                word.BidData.logs.Add(tlog);

                // The keyword's stored price is compared with the new bid. For mobile tasks the
                // bid is first converted to a PC price through MPriceFactor. The comparison is
                // exact float equality, and equality means the price would not change.
                if (word.Keyword.Price == (this.autoBid.Task.BidDevice == BidDevice.Mobile ? PriceConversion.MobileToPC(word.BidData.NewBid, word.Keyword.MPriceFactor) : word.BidData.NewBid))
                {
                    // With an unchanged price and a final status, ExceptionWordHandle decides
                    // whether the word is uploaded anyway. Otherwise the word simply stops
                    // running.
                    if (word.BidData.Status == AutoBidKeywordStatus.Succeeded || word.BidData.Status == AutoBidKeywordStatus.Failed) //结束
                    {
                        if (this.autoBid.autoBidUpload.ExceptionWordHandle(word))
                        {
                            this.autoBid.PrintDebugLog(string.Format("【{0}】进入上传价格队列", word.Keyword.Name));             
                            this.autoBid.autoBidUpload.WatingWords.Add(word);
                        }
                        else
                        {
                            this.autoBid.PrintDebugLog(string.Format("【{0}】完成：结束竞价NewPrice==word.Keyword.Price价格不上传", word.Keyword.Name));                            
                            word.BidData.Running = false;
                        }
                    }
                    else  //再来一次
                    {
                        // With an unchanged price and a non-final status, the word is timestamped
                        // and put back in the queue for another round, and Running is cleared.
                        this.autoBid.PrintDebugLog(string.Format("【{0}】NewPrice==word.Keyword.Price价格不上传", word.Keyword.Name));                   
                        word.BidData.RunTime = DateTime.Now;
                        this.autoBid.ReAutoBidIntoQueue(word);
                        word.BidData.Running = false;
                    }
                }
                else
                {
                    // A positive cancel value ends the round before queueing. tlog is already
                    // appended, and Running is left as it was.
                    if (this.autoBid.cancel > 0)
                    {
                        return;
                    }
                    this.autoBid.PrintDebugLog(string.Format("【{0}】进入上传价格队列", word.Keyword.Name));                                    
                    this.autoBid.autoBidUpload.WatingWords.Add(word);
                    this.autoBid.PrintDebugLog(string.Format("【{0}】进入上传价格队列后", word.Keyword.Name));
                }
            }
            catch (Exception e)
            {
                VALNOTRA.Common.LogHandlerService.DefaultLogger.WriteLog(e);
                this.autoBid.PrintDebugLog(string.Format("【{0}】异常{1}", word.Name, e.Message + "&" + e.StackTrace));
            }
        }

        /// <summary>
        /// 计算处理。
        /// </summary>
        /// <param name="word">关键词实体。</param>
        /// <param name="autoBidTask">自动竞价任务实体。</param>
        /// <param name="priceBestBid">出价类对象实例。</param>
        private void BidPriceHandle(AutoBidKeyword word, AutoBidTask autoBidTask,AutoBidPriceBest priceBestBid)
        {
            // The BidUnit is built from the raw CurrentPosition, including NoShow. The
            // normalisation below changes only BidData after the unit exists. Float prices and
            // limits are converted to decimal for the engine.
            BidUnit bidUnit = new BidUnit
            {
                WordId = word.KeywordId,
                Price = Convert.ToDecimal(word.BidData.BidPric),
                Position = word.BidData.CurrentPosition,
                BeforeNextDomain = word.PcCompetitorDomain,
                MaxBid = Convert.ToDecimal(word.BidData.MemoryMaxBid),
                MinBid = Convert.ToDecimal(word.BidData.MemoryMinBid),
                TargetPosition = word.BidData.MemoryDesiredPosition,
                Precision = word.BidData.Precesion
            };
            // NoShow and non-positive positions become int.MaxValue. Later tests such as
            // currentPosition != int.MaxValue and CurrentPosition <= MemoryDesiredPosition then
            // treat an unknown position as the worst rank.
            if (word.BidData.CurrentPosition > 0)
                word.BidData.CurrentPosition = word.BidData.CurrentPosition == PositionValue.NoShow ? int.MaxValue : word.BidData.CurrentPosition;
            else
                word.BidData.CurrentPosition = int.MaxValue;

            // Continue sets only NewBid, and Succeed finalises the word. Any other suggestion is
            // dispatched on Error, where only OverTheLimited and KeywordPositionUnstable change
            // anything; other errors leave BidData as normalised above.
            PriceBestResult bestResult = priceBestBid.GetBestPrice(bidUnit);
            if (bestResult.SuggestResult == Suggest.Continue)
            {
                word.BidData.NewBid = Convert.ToSingle(bestResult.Price);
            }
            else if (bestResult.SuggestResult == Suggest.Succeed)//结束
            {
                word.BidData.NewBid = Convert.ToSingle(bestResult.Price);
                word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                word.BidData.CurrentPosition = bestResult.Position;
                word.BidData.DetailInfoCode = DetailInfo.Nomal;
                word.BidData.DetailInfoMsg = "";

                // OverTheMinLimited is reported only when the engine's position differs from the
                // target, and that branch leaves PcCompetitorDomain unchanged. At positions 1 and
                // 11 the first slot is blanked and the second takes the engine's first domain, or
                // its second if the first is empty. Other positions copy both domains.
                if (bestResult.Error == DetailInfo.OverTheMinLimited && bestResult.Position != word.BidData.MemoryDesiredPosition)
                {
                    word.BidData.DetailInfoCode = DetailInfo.OverTheMinLimited;
                    word.BidData.DetailInfoMsg = "Very low prices";
                }
                else if (word.BidData.CurrentPosition == 1 || word.BidData.CurrentPosition == 11)
                {
                    word.PcCompetitorDomain = new string[] { string.Empty, string.IsNullOrEmpty(bestResult.BeforeNextDomain[0]) ? bestResult.BeforeNextDomain[1] : bestResult.BeforeNextDomain[0] };
                }
                else
                {
                    word.PcCompetitorDomain = new string[] { bestResult.BeforeNextDomain[0], bestResult.BeforeNextDomain[1] };
                }

                // A keyword already in optimal has its success reported as SuggestRank instead of
                // Nomal.
                if (optimal.ContainsKey(word.KeywordId))//获取最优排名
                {
                    word.BidData.DetailInfoCode = DetailInfo.SuggestRank;
                    word.BidData.DetailInfoMsg = "The optimal location";
                }
                this.autoBid.WordCompletedHandle(word);
            }
            else
            {
                // exceedPrice is true only when the keyword is already in optimal with a value
                // other than 4. Value 4 marks the right-side retarget state, which still allows
                // the first-time optimal-rank handling.
                bool exceedPrice = false;  // 超出日限额
                if (optimal.ContainsKey(word.KeywordId))
                {
                    exceedPrice = true;
                    if (optimal[word.KeywordId] == 4) // 日限额超出不得
                    {
                        exceedPrice = false;
                    }
                }

                switch (bestResult.Error)
                {
                    case DetailInfo.OverTheLimited:
                        {
                            // This is the first over-limit result under the OptimalRank strategy,
                            // and the position is known. The current price is kept as NewBid, and
                            // the branch chooses how to look for the best reachable rank. Every
                            // path here returns with the status unchanged.
                            if (autoBidTask.StrategyOverlimitedPrice == StrategyOverlimitedPrice.OptimalRank && !exceedPrice)
                            {
                                int currentPosition = word.BidData.CurrentPosition;
                                if (currentPosition != int.MaxValue)
                                {

                                    word.BidData.DetailInfoCode = DetailInfo.SuggestRank;
                                    word.BidData.NewBid = word.BidData.BidPric;
                                    word.BidData.OriginalDesiredPosition = word.BidData.MemoryDesiredPosition;
                                    // With no left or top target, the keyword is marked once and
                                    // handled as an organic position.
                                    if (autoBidTask.LeftDesiredPosition == 0 && autoBidTask.TopDesiredPosition == 0)
                                    {
                                        if (!optimal.ContainsKey(word.KeywordId))
                                        {
                                            optimal.Add(word.KeywordId, (int)autoBidTask.StrategyOverlimitedPrice);
                                            OptimalRankHandle(word, CrawlerComm.PositionType.organic);
                                        }
                                    }
                                    else if (currentPosition > 10 && autoBidTask.RightDesiredPosition != 0)
                                    {
                                        int ovalue = 0;
                                        if (optimal.TryGetValue(word.KeywordId, out ovalue))
                                        {
                                            // A second over-limit result with marker 4 switches
                                            // the marker to the strategy value and hands the word
                                            // to organic optimal-rank handling.
                                            if (ovalue == 4) //超限价加计划预算情况
                                            {
                                                optimal[word.KeywordId] = (int)autoBidTask.StrategyOverlimitedPrice;
                                                OptimalRankHandle(word, CrawlerComm.PositionType.organic);
                                            }
                                        }
                                        else
                                        {
                                            var target = word.BidData.MemoryDesiredPosition;
                                            optimal.Add(word.KeywordId, 4);
                                            word.BidData.MemoryDesiredPosition = (word.BidData.MemoryDesiredPosition > 10 ? currentPosition : (autoBidTask.RightDesiredPosition + 10));

                                            // min is the lowest logged price whose position met
                                            // the new target, and max is the highest price that
                                            // missed it. Each is 0 when no log qualifies. Example:
                                            // logs of 2.0 at position 11 and 1.5 at position 15
                                            // with target 12 give min 2.0 and max 1.5.
                                            float min = word.BidData.logs.Where(i => i.CurrentPosition <= word.BidData.MemoryDesiredPosition).DefaultIfEmpty(new AutoBidLog() { Price = 0 }).Min(i => i.Price);
                                            float max = word.BidData.logs.Where(i => i.CurrentPosition > word.BidData.MemoryDesiredPosition).DefaultIfEmpty(new AutoBidLog() { Price = 0 }).Max(i => i.Price);

                                            //重新计算最大出价和最低出价
                                            if (min != 0 && min < autoBidTask.RightMaxBid)
                                            {
                                                // If min is nonzero and below RightMaxBid it becomes
                                                // the ceiling, otherwise RightMaxBid does. The floor
                                                // is then reset from the task's MinPrice, or 0.1
                                                // when that is disabled.
                                                word.BidData.MemoryMaxBid = min;
                                                if (max != 0 && max > word.BidData.MemoryOriginalMinBid)
                                                {
                                                    word.BidData.MemoryMinBid = max;
                                                }
                                                else
                                                {
                                                    word.BidData.MemoryMinBid = word.BidData.MemoryOriginalMinBid;
                                                }
                                            }
                                            else
                                            {
                                                word.BidData.MemoryMaxBid = autoBidTask.RightMaxBid;
                                            }
                                            word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;

                                            this.autoBid.PrintDebugLog(string.Format("【{0}】右排名最优取值{1}:{2}", word.Name, word.BidData.OriginalBid, word.BidData.MemoryOriginalMaxBid));

                                            word.BidData.MemoryMinBid = autoBidTask.IsMinPriceEnable ? autoBidTask.MinPrice : 0.1f;

                                            // The next round starts from the new ceiling, and
                                            // IsFirst forces the precision binary search to run
                                            // again against the new target.
                                            word.BidData.NewBid = word.BidData.MemoryMaxBid;
                                            word.BidData.IsFirst = true;

                                            this.autoBid.PrintDebugLog(string.Format("【{0}】Target:{1}->{2}", word.Name, target, word.BidData.MemoryDesiredPosition));
                                        }

                                    }
                                    else if (!optimal.ContainsKey(word.KeywordId))
                                    {
                                        optimal.Add(word.KeywordId, (int)autoBidTask.StrategyOverlimitedPrice);
                                        OptimalRankHandle(word, CrawlerComm.PositionType.ad);
                                    }
                                    word.BidData.DetailInfoMsg = "get max bid optimal position";
                                    return;
                                }

                                // With an unknown position, the best rank is chosen from the logs.
                                // For each configured side it takes the lowest-position log within
                                // that side's max bid, using positions 1–10 for left and top and
                                // 11–90 for right. Left wins over top, and top over right.
                                // Example: two top logs, position 4 at 1.8 and position 7 at 1.2,
                                // give position 4.
                                List<AutoBidLog> logs = word.BidData.logs;
                                if (logs != null)
                                {
                                    List<AutoBidLog> lstLog = logs.ToList();

                                    AutoBidLog l = null;    // 排名最优化中的左排名日志
                                    AutoBidLog t = null;    // 排名最优化中的上排名日志
                                    AutoBidLog r = null;    // 排名最优化中的右排名日志
                                    if (autoBid.Task.LeftDesiredPosition != 0)
                                    {
                                        var ls = lstLog.Where(i => i.Price <= autoBid.Task.LeftMaxBid && i.CurrentPosition > 0 && i.CurrentPosition <= 10);
                                        if (ls != null)
                                        {
                                            l = ls.OrderBy(l1 => l1.CurrentPosition).FirstOrDefault();
                                        }
                                    }
                                    if (autoBid.Task.TopDesiredPosition != 0)
                                    {
                                        var ls = lstLog.Where(i => i.Price <= autoBid.Task.TopMaxBid && i.CurrentPosition > 0 && i.CurrentPosition <= 10);
                                        if (ls != null)
                                        {
                                            t = ls.OrderBy(l1 => l1.CurrentPosition).FirstOrDefault();
                                        }
                                    }
                                    if (autoBid.Task.RightDesiredPosition != 0)
                                    {
                                        var ls = lstLog.Where(i => i.Price <= autoBid.Task.RightMaxBid && i.CurrentPosition > 10 && i.CurrentPosition < 91);
                                        if (ls != null)
                                        {
                                            r = ls.OrderBy(l1 => l1.CurrentPosition).FirstOrDefault();
                                        }
                                    }

                                    AutoBidLog optimalLog = l != null ? l : (t != null ? t : r);

                                    if (optimalLog != null)
                                    {
                                        word.BidData.NewBid = optimalLog.Price;
                                        // A non-positive PositionType from the chosen log is
                                        // stored as -1.
                                        word.BidData.PositionType = optimalLog.PositionType > 0 ? optimalLog.PositionType : -1;
                                        word.BidData.CurrentPosition = optimalLog.CurrentPosition;
                                        word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                                        word.BidData.DetailInfoCode = DetailInfo.SuggestRank;
                                        word.BidData.DetailInfoMsg = "建议最优排名";
                                        word.PcCompetitorDomain = optimalLog.BeforeNextDomain;
                                        word.PcAdDistribution = this.autoBid.Task.BidDevice == BidDevice.PC ? optimalLog.PcAdDistribution : optimalLog.MobiAdDistribution;
                                        this.autoBid.WordCompletedHandle(word);
                                    }
                                    else
                                    {
                                        // If no log fits, the word fails as NoImpression. The bid
                                        // is the smaller of OriginalBid and MemoryMaxBid.
                                        word.BidData.CurrentPosition = PositionValue.NoShow;
                                        word.BidData.Status = AutoBidKeywordStatus.Failed;
                                        word.BidData.NewBid = word.BidData.OriginalBid > word.BidData.MemoryMaxBid ? word.BidData.MemoryMaxBid : word.BidData.OriginalBid;
                                        word.BidData.DetailInfoCode = DetailInfo.NoImpression;
                                        word.BidData.DetailInfoMsg = "No Impression";
                                    }
                                }
                                else
                                {
                                    word.BidData.Status = AutoBidKeywordStatus.Failed;
                                    word.BidData.NewBid = word.BidData.OriginalBid > word.BidData.MemoryMaxBid ? word.BidData.MemoryMaxBid : word.BidData.OriginalBid;
                                    word.BidData.CurrentPosition = PositionValue.NoShow;
                                    word.BidData.DetailInfoCode = DetailInfo.NoImpression;
                                    word.BidData.DetailInfoMsg = "No Impression";
                                }
                                return;
                            }

                            // When OptimalRank handling has already happened for this keyword, the
                            // word succeeds at the capped original bid with position NoShow.
                            if (autoBidTask.StrategyOverlimitedPrice == StrategyOverlimitedPrice.OptimalRank && exceedPrice)
                            {
                                word.BidData.NewBid = word.BidData.OriginalBid > word.BidData.MemoryMaxBid ? word.BidData.MemoryMaxBid : word.BidData.OriginalBid;
                                word.BidData.CurrentPosition = PositionValue.NoShow;
                                word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                                word.BidData.DetailInfoCode = DetailInfo.SuggestRank;
                                word.BidData.DetailInfoMsg = "";
                                this.autoBid.WordCompletedHandle(word);
                                return;
                            }

                            // If the word is already at or better than its target despite the
                            // limit, it succeeds with the NewBid left by earlier steps.
                            if (word.BidData.CurrentPosition != PositionValue.NoShow && word.BidData.CurrentPosition <= word.BidData.MemoryDesiredPosition)
                            {
                                word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                                word.BidData.DetailInfoCode = DetailInfo.Nomal;
                                word.BidData.DetailInfoMsg = "";
                                this.autoBid.WordCompletedHandle(word);
                                return;
                            }

                            // CeilingPrice bids the maximum. Other strategies bid the smaller of
                            // original and maximum, for example 2.5 for an original 3.0 and a
                            // maximum 2.5.
                            if (autoBidTask.StrategyOverlimitedPrice == StrategyOverlimitedPrice.CeilingPrice)
                            {
                                word.BidData.NewBid = word.BidData.MemoryMaxBid;
                            }
                            else
                            {
                                word.BidData.NewBid = word.BidData.OriginalBid > word.BidData.MemoryMaxBid ? word.BidData.MemoryMaxBid : word.BidData.OriginalBid;
                            }
                            // The reported rank comes from the last log at that bid with a
                            // position from 1 to 90. Without such a log, the original position and
                            // type are restored.
                            AutoBidLog lp = word.BidData.logs.Where(l => l.CurrentPosition > 0 && l.CurrentPosition < 91 && Math.Abs(l.Price - word.BidData.NewBid) < 0.001).LastOrDefault();
                            if (lp != null)
                            {
                                word.BidData.PositionType = lp.PositionType;
                                word.BidData.CurrentPosition = lp.CurrentPosition;
                                word.PcCompetitorDomain = lp.BeforeNextDomain;
                                word.PcAdDistribution = this.autoBid.Task.BidDevice == BidDevice.PC ? lp.PcAdDistribution : lp.MobiAdDistribution;
                            }
                            else
                            {
                                word.BidData.PositionType = word.BidData.OriginalPositionType;
                                word.BidData.CurrentPosition = word.BidData.OriginalPosition;
                            }

                            word.BidData.Status = AutoBidKeywordStatus.Failed;
                            // A NoShow position keeps PlanBudgetOut if it was already set and
                            // otherwise becomes NoImpression. A shown position becomes
                            // OverTheLimited.
                            word.BidData.DetailInfoCode = word.BidData.CurrentPosition == PositionValue.NoShow ? (word.BidData.DetailInfoCode == DetailInfo.PlanBudgetOut ? DetailInfo.PlanBudgetOut : DetailInfo.NoImpression) : DetailInfo.OverTheLimited;
                            word.BidData.DetailInfoMsg = "超限价";
                            this.autoBid.WordCompletedHandle(word);
                            return;
                        }
                    case DetailInfo.KeywordPositionUnstable:
                        {
                            // An unstable rank fails the word, restores the original position and
                            // type, and falls back to the capped original bid.
                            word.BidData.Status = AutoBidKeywordStatus.Failed;
                            word.BidData.CurrentPosition = word.BidData.OriginalPosition;
                            word.BidData.PositionType = word.BidData.OriginalPositionType;
                            word.BidData.DetailInfoCode = DetailInfo.KeywordPositionUnstable;
                            word.BidData.DetailInfoMsg = "排名不稳";
                            word.BidData.NewBid = word.BidData.OriginalBid > word.BidData.MemoryMaxBid ? word.BidData.MemoryMaxBid : word.BidData.OriginalBid;
                            this.autoBid.WordCompletedHandle(word);
                            return;
                        }
                }
            }
        }

        #region 已达意向排名
        /// <summary>
        ///  已达意向排名。
        /// </summary>
        /// <param name="word">关键词实体。</param>
        /// <param name="autoBidTask">自动竞价任务实体。</param>
        /// <returns>已达意向排名结果。</returns>
        private bool AlreadyToDesiredPositionHandle(AutoBidKeyword word, AutoBidTask autoBidTask)
        {
            // Each keyword ID is evaluated at most once for the life of this strategy instance.
            // Later calls for the same ID return false without comparing positions. The Count == 0
            // branch has the same effect as the else branch.
            if (checkedWordIds.Count == 0)
            {
                checkedWordIds.Add(word.KeywordId);
            }
            else
            {
                if (checkedWordIds.Exists(k => k == word.KeywordId))
                {
                    return false;
                }
                checkedWordIds.Add(word.KeywordId);
            }

            // A smaller position number is a better rank. Example: with target 3 and current 2,
            // GreaterSkip and EqualGreaterSkip return true and EqualSkip false. Strategy values
            // not listed return false.
            switch (autoBidTask.StrategyReachedPosition) //意向排名
            {
                case StrategyReachedPosition.EqualSkip:
                    {
                        if (word.BidData.CurrentPosition == word.BidData.MemoryDesiredPosition)
                        {
                            return true;
                        }
                        break;
                    }
                case StrategyReachedPosition.GreaterSkip:
                    {
                        if (word.BidData.CurrentPosition < word.BidData.MemoryDesiredPosition)
                        {
                            return true;
                        }
                        break;
                    }
                case StrategyReachedPosition.EqualGreaterSkip:
                    {
                        if (word.BidData.CurrentPosition <= word.BidData.MemoryDesiredPosition)
                        {
                            return true;
                        }
                        break;
                    }
            }
            return false;
        }
        #endregion

        #region 逆向词
        /// <summary>
        ///  逆向词的判断。
        /// </summary>
        /// <param name="word">关键词实体。</param>
        /// <returns>是否为逆向词。</returns>
        private bool TheReverseHandle(AutoBidKeyword word)
        {
            bool isReverse = false;
            // lastLog is non-null because the caller requires at least one log.
            AutoBidLog lastLog = word.BidData.logs.LastOrDefault();

            // A move smaller than four precision steps, with a positive current bid, is too small
            // to judge, so the word is not treated as reverse. Example: precision 0.05, last 1.00
            // and now 1.15 give a difference of 0.15, which is below 0.2.
            if (Convert.ToDecimal(Math.Abs((lastLog.Price - word.BidData.BidPric))) < (4 * word.BidData.Precesion) && 
                word.BidData.BidPric > 0)
            {
                return false;
            }

            // A word shown neither before nor now cannot be classed as reverse.
            if (word.BidData.CurrentPosition == PositionValue.NoShow && lastLog.CurrentPosition == PositionValue.NoShow)
            {
                isReverse = false;
            }
            else if (word.BidData.CurrentPosition == PositionValue.NoShow && lastLog.CurrentPosition > -1 && lastLog.CurrentPosition < 91 && word.BidData.BidPric > lastLog.Price || //出价小于上次价格&&上次排名不为99&&本次为99
                        word.BidData.CurrentPosition > -1 && word.BidData.CurrentPosition < 91 && lastLog.CurrentPosition == PositionValue.NoShow && word.BidData.BidPric < lastLog.Price)
            {
                // Reverse cases here are raising the price and losing a shown rank (0–90), or
                // lowering the price and gaining one.
                isReverse = true;
            }
            else if (lastLog.CurrentPosition > -1 && lastLog.CurrentPosition < 91 && word.BidData.CurrentPosition > -1 && word.BidData.CurrentPosition < 91)
            {
                // When both ranks are shown, reverse means a higher price gave a worse position,
                // or a lower price a better one. Example: 1.0 at position 3 before and 1.5 at
                // position 5 now.
                if (lastLog.Price > word.BidData.BidPric && lastLog.CurrentPosition > word.BidData.CurrentPosition ||
                    lastLog.Price < word.BidData.BidPric && lastLog.CurrentPosition < word.BidData.CurrentPosition)
                {
                    isReverse = true;
                }
            }
            else
            {
                isReverse = false;
            }

            if (isReverse)
            {
                // A reverse word fails, gets its price restored, has its own TheRevers log
                // appended, is queued for upload and is marked complete. The caller then appends
                // tlog as well.
                word.BidData.Status = AutoBidKeywordStatus.Failed;
                word.BidData.DetailInfoCode = DetailInfo.TheReverse;
                word.BidData.DetailInfoMsg = "逆向词";
                this.autoBid.BackOrginalPrice(word);
                word.BidData.logs.Add(this.autoBid.BuiledLog(word, (int)LogStatus.TheRevers));
                this.autoBid.autoBidUpload.WatingWords.Add(word);
                this.autoBid.WordCompletedHandle(word);
                return true;
            }
            return false;
        }
        #endregion
    }
}
