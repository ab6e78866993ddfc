/*
 * Moves a batch of auto-bid keywords through a crawl of Baidu ad positions and hands each result
 * to the bidding strategy or to the upload queue. IntoCrawler walks the batch under a lock. It
 * first lets FirstInvalidSearchHandle and ExistEffectiveOfferPricehHandle settle a word without
 * crawling, then waits on the crawler's load before queuing an asynchronous crawl. CallBackHandle
 * receives the crawl result and routes it to CrawlerErrorHandle, NoShowHandle, or PositionHandle
 * followed by AgainInvalidSearchHandle and the review check. Outcomes end in re-queuing through
 * ReAutoBidIntoQueue, finishing through WordCompletedHandle, or a new price through ComputingBid
 * or the upload WatingWords list. The word's BidData is the shared state every step reads and
 * rewrites, and the task's thread counter is decremented when a word leaves before crawling or
 * when its crawl callback runs.
 */
namespace VALNOTRA.AutoBid.Engine {
    using VALNOTRA.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using VALNOTRA.Autobid.Common.Common;
    using CrawlerEngine.Entity;
    using VALNOTRA.Autobid.Common;
    using CrawlerEngine.Service;
    using VALNOTRA.Autobid.Common.TaskModel;
    using VALNOTRA.Autobid.Common.KeywordModel;
    using VALNOTRA.BaiduApiRank.Service;
    using VALNOTRA.CrawlerComm;
    using VALNOTRA.AutoBid.Business;

    /// <summary>
    /// 爬虫相关处理
    /// </summary>
    internal static class AutoBidCrawler {
        /// <summary>
        /// Held for a whole IntoCrawler pass, so batches from different callers are throttled and
        /// dispatched one after another; CallBackHandle does not take it.
        /// </summary>
        private static object intoLock = new object();
        /// <summary>
        /// 进入爬虫队列
        /// </summary>
        /// <param name="autoBid"></param>
        /// <param name="words"></param>
        internal static void IntoCrawler(AutoBid autoBid, List<AutoBidKeyword> words) {
            // Words are handled in list order. A word settled before the crawl is counted off the
            // task's thread counter right away, since no crawl callback will do that for it. The
            // lock stays held through the throttle wait below, so another caller of IntoCrawler
            // blocks until this whole batch has been dispatched.
            lock (intoLock) {
                for (int i = 0; i < words.Count; i++) {
                    var word = words[i];
                    autoBid.PrintDebugLog($"【{word.Keyword.Name}】开始调整...a {word.Keyword.ID}");
                    try {
                        // A word whose keyword status marks the search invalid for this device,
                        // and which has no bid logs yet, is priced without crawling; later rounds
                        // of such a word go through the crawl.
                        if (FirstInvalidSearchHandle(autoBid, word)) {
                            Interlocked.Decrement(ref autoBid.OneTaskAutoBidThreadsCount);
                            continue;
                        }

                        // Busy-waits while the crawler's Value is at least 90% of its Key: with
                        // Key 100, a Value of 90 keeps waiting and a Value of 89 lets the word
                        // through. Thread.Sleep(0) only yields the time slice, so this spins. A
                        // cancel leaves the loop, but the word still goes on to the checks below.
                        var statistics = CrawlerService.GetInstance().CrawlerStateStatistics();
                        while (statistics.Value >= statistics.Key * 0.9) {
                            if (autoBid.cancel > 0) {
                                break;
                            }
                            Thread.Sleep(0);
                            statistics = CrawlerService.GetInstance().CrawlerStateStatistics();
                        }
                        // Words waiting for review get a separate progress message; the review
                        // itself is settled in CallBackHandle.
                        if (word.BidData.ReviewStatus == ReviewStatus.WaitingReview) {
                            autoBid.PrintLog(string.Format("【{0}】[复查]开始调整...", word.Keyword.Name));
                        }
                        else {
                            autoBid.PrintLog(string.Format("【{0}】开始调整...", word.Keyword.Name));
                        }

                        // If an earlier bidding log already holds the current new bid, its
                        // position is reused and the crawl is skipped.
                        if (ExistEffectiveOfferPricehHandle(autoBid, word)) {
                            Interlocked.Decrement(ref autoBid.OneTaskAutoBidThreadsCount);
                            continue;
                        }

                        // Keyword uses ReplaceKeyword when it is set, otherwise the keyword name.
                        // With specified domains, only the user's domains are matched, with
                        // Accurate matching. Otherwise account and user domains are merged by
                        // Union, which drops duplicates, and matching is Extensive. Null domain
                        // arrays become empty lists.
                        var request = new BaiduCrawlerRequest() {
                            TaskId = autoBid.Task.Id,
                            AreaCode = CommonCenter.GetVALNOTRARegionById(autoBid.Task.RegionParentApiId, autoBid.Task.RegionChildAjaxId).AjaxId,
                            DeviceType = autoBid.Task.BidDevice == BidDevice.PC ? CrawlerComm.DeviceType.PC : CrawlerComm.DeviceType.Mobile,
                            Keyword = string.IsNullOrEmpty(word.ReplaceKeyword) ? word.Keyword.Name : word.ReplaceKeyword,
                            DomainList = autoBid.AccountData.IsSpecifiedDomains ? (autoBid.AccountData.UserSettingDomain ?? new string[] { }).ToList() : (autoBid.AccountData.AccountDomains ?? new string[0]).Union(autoBid.AccountData.UserSettingDomain ?? new string[0]).ToList(),
                            GroupDomainList = autoBid.Task.GroupDomain != null ? autoBid.Task.GroupDomain.ToList() : new List<string>(),
                            SearchEngineType = SearchEngineType.Baidu,
                            MacthType = autoBid.AccountData.IsSpecifiedDomains ? CrawlerComm.Matchtype.Accurate : CrawlerComm.Matchtype.Extensive,
                            Islive = word.IsHealthWord || CommonConfigManager.InternalConfig.BidIsLive == 1,
                            AccountId = autoBid.Task.AccountId
                        };
                        // A cancel seen after the request is built still counts the word off, so
                        // that word never reaches CrawlAsync.
                        if (autoBid.cancel > 0) {
                            Interlocked.Decrement(ref autoBid.OneTaskAutoBidThreadsCount);
                            continue;
                        }
                        autoBid.PrintDebugLog($"【{word.Keyword.Name}】开始调整...b {word.Keyword.ID}");

                        // The callback decrements the counter before handling the result, so the
                        // count drops as soon as the crawl returns.
                        CrawlerService.GetInstance().CrawlAsync(state => {
                            Interlocked.Decrement(ref autoBid.OneTaskAutoBidThreadsCount);
                            CallBackHandle(state, autoBid, word);
                        }, request);
                    }
                    catch (Exception ex) {
                        // A failure for one word is logged, and the loop moves on to the next
                        // word.
                        LogHandlerService.DefaultLogger.WriteLog(ex);
                        autoBid.PrintDebugLog($"【{word.Name}】爬虫异常：{ex.Message + ex.StackTrace}");
                    }
                }
            }
        }

        /// <summary>
        /// Looks for the latest log whose price is within 0.02 of NewBid and whose status is
        /// Bidding; with NewBid 1.50, a log at 1.49 matches and one at 1.55 does not. A match
        /// copies that log's position, competitor domains and ad distribution into the word and
        /// feeds the strategy as if a crawl had returned them. Returns true whenever a match was
        /// found, even if a cancel stops it before ComputingBid. Any exception returns false, so
        /// the caller crawls instead.
        /// </summary>
        private static bool ExistEffectiveOfferPricehHandle(AutoBid autoBid, AutoBidKeyword word) {
            try {
                var log = word.BidData.logs.Where(l => Math.Abs(l.Price - word.BidData.NewBid) < 0.02 && l.Status == (int)LogStatus.Bidding).LastOrDefault();
                if (log != null) {
                    word.BidData.PositionType = log.PositionType;
                    word.BidData.CurrentPosition = log.CurrentPosition;
                    word.BidData.DetailInfoCode = DetailInfo.Nomal;
                    word.BidData.DetailInfoMsg = "";
                    word.PcCompetitorDomain = log.BeforeNextDomain;
                    word.BidData.GroupPosition = log.GroupPosition;

                    // The device decides which device-specific position fields receive the copied
                    // values; on both branches the chosen distribution goes into PcAdDistribution.
                    if (autoBid.Task.BidDevice == BidDevice.Mobile) {
                        word.PcAdDistribution = log.MobiAdDistribution;
                        word.MoblieCurrentPosition = word.BidData.CurrentPosition;
                        word.MoblieCurrentPositionType = word.BidData.PositionType;
                    }
                    else {
                        word.PcAdDistribution = log.PcAdDistribution;
                        word.PcCurrentPositionType = word.BidData.PositionType;

                        word.PcCurrentPosition = word.BidData.CurrentPosition;
                    }
                    autoBid.UpdatePrice(word);
                    autoBid.PrintDebugLog($"【{word.Name}】{word.BidData.BidPric}");
                    autoBid.PrintDebugLog($"【{word.Name}】存在有效排名{(word.BidData.PositionType == (int)PositionType.Left ? "左" : word.BidData.PositionType == (int)PositionType.Head ? "顶" : word.BidData.PositionType == (int)PositionType.Right ? "右" : word.BidData.PositionType.ToString())}:{word.BidData.CurrentPosition}");

                    // On cancel the position is already stored, but no change event or new bid is
                    // produced.
                    if (autoBid.cancel > 0) {
                        return true;
                    }
                    autoBid.WordChangedHandle(word);
                    // The no-show retry count is reset before each strategy call that follows a
                    // known position.
                    word.BidData.ApiNoShowTryTimes = 0;
                    autoBid.autoBidStrategy.ComputingBid(word);

                    return true;
                }
                return false;
            }
            catch (Exception ex) {
                LogHandlerService.DefaultLogger.WriteLog(ex);
                autoBid.PrintDebugLog($"【{word.Name}】ExistEffectiveOfferPricehHandle：{ex.Message + ex.StackTrace}");
                return false;
            }
        }

        /// <summary>
        /// Handles a finished crawl for one word, and the order of checks matters. A missing
        /// CrawlerItem re-queues at once, and a crawler error goes to CrawlerErrorHandle. An empty
        /// result or missing ad position counts as a no-show, and a zero rank ends the word. Only a
        /// real rank reaches PositionHandle and the bidding steps. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        private static void CallBackHandle(object state, AutoBid autoBid, AutoBidKeyword word) {
            try {
                autoBid.PrintDebugLog($"【{word.Keyword.Name}】爬虫结束");
                // UpdatePrice runs before any branch, so every branch below sees the word after
                // it.
                autoBid.UpdatePrice(word);
                autoBid.PrintDebugLog($"【{word.Name}】{word.BidData.BidPric}");
                CrawlerItem item = state as CrawlerItem;
                if (item == null) {
                    autoBid.PrintDebugLog($"【{word.Keyword.Name}】爬虫错误结束:state == null；重新进入队列");
                    // RunTime is set to now here, while network and timeout errors in
                    // CrawlerErrorHandle push it forward by PriceEffectTime seconds.
                    word.BidData.RunTime = DateTime.Now;
                    autoBid.ReAutoBidIntoQueue(word);
                    word.BidData.Running = false;
                    return;
                }
                if (item.Error != null) {
                    CrawlerErrorHandle(autoBid, word, item);
                    return;
                }
                var result = CrawlerService.GetInstance().GetCrawlerResult(item);
                if (result == null
                    || result.AdPositionItem == null) {
                    NoShowHandle(autoBid, word);
                    return;
                }
                // A position item with rank 0 is final: the word is marked succeeded with
                // UnableExpected and PositionType -1, then completed with no further bidding.
                if (result.AdPositionItem.Value.Rank == 0) {
                    word.BidData.PositionType = -1;
                    word.BidData.CurrentPosition = PositionValue.NoShow;
                    word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                    word.BidData.DetailInfoCode = DetailInfo.UnableExpected;
                    word.BidData.DetailInfoMsg = "Rank is null";
                    word.BidData.Running = false;
                    autoBid.PrintDebugLog($"【{word.Keyword.Name}】爬虫错误结束:item.AdPositionItem.Value.Rank==0；结束竞价");
                    autoBid.WordCompletedHandle(word);
                    return;
                }

                PositionHandle(autoBid, word, result);
                // A word that has already been bid on, whose keyword is invalid for this device
                // but now ranks 1 to 90, is closed here with a rolled-back price.
                if (AgainInvalidSearchHandle(autoBid, word)) {
                    return;
                }
                // A waiting review is used up once, because the state moves to Review. If the word
                // now ranks worse than MemoryDesiredPosition but still within 1 to 90 (desired 3,
                // current 5), a fresh ceiling and the keyword's own price become the memory bounds
                // and bidding continues. Otherwise, for example at current 2 or at a position
                // outside that range, the word is completed as succeeded.
                if (word.BidData.ReviewStatus == ReviewStatus.WaitingReview) {
                    word.BidData.ReviewStatus = ReviewStatus.Review;
                    if (word.BidData.CurrentPosition > word.BidData.MemoryDesiredPosition && word.BidData.CurrentPosition > 0 && word.BidData.CurrentPosition < 91) {
                        int memoryDesiredPosition = 0;
                        // The desired position returned by this call is discarded; only the
                        // ceiling price is kept.
                        word.BidData.MemoryMaxBid = autoBid.CeilingPriceOfNotDesiredPosition(out memoryDesiredPosition);
                        word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;
                        autoBid.PrintDebugLog(string.Format("【{0}】复查取值{1}:{2}", word.Name, word.BidData.OriginalBid, word.BidData.MemoryOriginalMaxBid));
                        word.BidData.MemoryMinBid = word.Keyword.Price;

                        autoBid.PrintDebugLog(string.Format("【{0}】[复查]需要竞价", word.Keyword.Name));
                    }
                    else {
                        word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                        word.BidData.DetailInfoCode = DetailInfo.Nomal;
                        word.BidData.DetailInfoMsg = string.Empty;
                        word.BidData.Running = false;
                        autoBid.PrintDebugLog(string.Format("【{0}】[复查]不需要竞价", word.Keyword.Name));
                        autoBid.WordCompletedHandle(word);
                        return;
                    }
                }
                // A cancel after the position is recorded skips the change event and any new
                // price.
                if (autoBid.cancel > 0) {
                    return;
                }
                autoBid.WordChangedHandle(word);

                // With logs this is a later round, and the strategy decides. On the first round
                // the bid is compared with the ceiling from CeilingPriceOfNotDesiredPosition. If
                // BidPric already exceeds it, for example 5.0 against a ceiling of 3.0, the bid
                // jumps straight to 3.0 through OneStepHighestPrice instead of going to the
                // strategy.
                if (word.BidData.logs.Count > 0) {
                    word.BidData.ApiNoShowTryTimes = 0;
                    autoBid.autoBidStrategy.ComputingBid(word);
                }
                else {
                    int desiredPosition;
                    var max = autoBid.CeilingPriceOfNotDesiredPosition(out desiredPosition);
                    if (word.BidData.BidPric > max) {
                        autoBid.PrintDebugLog($"【{word.Name}】原始价格{word.BidData.BidPric}大于最高限价{max}，一步最高限价{max}");
                        word.BidData.MemoryDesiredPosition = desiredPosition;
                        OneStepHighestPrice(word, max, autoBid);
                        return;
                    }
                    else {
                        word.BidData.ApiNoShowTryTimes = 0;
                        autoBid.autoBidStrategy.ComputingBid(word);
                    }
                }
            }
            catch (Exception ex) {
                LogHandlerService.DefaultLogger.WriteLog(ex);
                autoBid.PrintDebugLog($"【{word.Keyword.Name}】异常{ex.Message + "&" + ex.StackTrace}");
            }
        }

        /// <summary>
        /// 一步最高价
        /// </summary>
        /// <param name="word"></param>
        /// <param name="maxPric"></param>
        static void OneStepHighestPrice(AutoBidKeyword word, float maxPric, AutoBid autoBid) {
            // Sets the new bid and both memory maxima to the ceiling in one step, records a
            // OneStepHighestPrice log and puts the word on the upload waiting list. No strategy
            // call follows, and Running is left as it is.
            word.BidData.NewBid = maxPric;
            word.BidData.MemoryMaxBid = maxPric;
            word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;
            autoBid.PrintDebugLog(string.Format("【{0}】一步最高取值{1}:{2}", word.Name, word.BidData.OriginalBid, word.BidData.MemoryOriginalMaxBid));
            word.BidData.logs.Add(autoBid.BuiledLog(word, (int)LogStatus.OneStepHighestPrice));
            autoBid.autoBidUpload.WatingWords.Add(word);
        }

        /// <summary>
        /// Sorts crawler errors into retries and endings. Network, verification-code and timeout
        /// errors, including the literal code 40001, flag a network check and delay the retry by
        /// PriceEffectTime seconds. Frequent-access errors block the calling thread for 2 seconds,
        /// and cookie errors retry at once. Area, argument, empty-page and other crawler errors end
        /// the word as succeeded, with PositionType -1, a log entry and WordCompletedHandle.
        /// Unknown codes only clear Running, which every case does after the switch.
        /// </summary>
        private static void CrawlerErrorHandle(AutoBid autoBid, AutoBidKeyword word, CrawlerItem state) {
            switch (state.Error.ErrorCode) {
                case CrawlerErrorDefine.NetworkErr:
                    autoBid.NeedCheckNetwork = true;
                    word.BidData.DetailInfoCode = DetailInfo.NetworkBroken;
                    // With a PriceEffectTime of 30, the retried word gets a RunTime of now plus 30
                    // seconds.
                    word.BidData.RunTime = DateTime.Now.AddSeconds((CommonConfigManager.CommonConfig.PriceEffectTime));
                    autoBid.ReAutoBidIntoQueue(word);
                    autoBid.PrintDebugLog(string.Format("【{0}】断网恢复中:重新进入队列{1}", word.Keyword.Name, CrawlerErrorDefine.NetworkErr));
                    autoBid.PrintLog(string.Format("【{0}】进入队列", word.Keyword.Name));
                    break;
                case CrawlerErrorDefine.VifCodeErr:
                    autoBid.NeedCheckNetwork = true;
                    word.BidData.DetailInfoCode = DetailInfo.NetworkBroken;
                    word.BidData.RunTime = DateTime.Now.AddSeconds((CommonConfigManager.CommonConfig.PriceEffectTime));
                    autoBid.ReAutoBidIntoQueue(word);
                    autoBid.PrintDebugLog(string.Format("【{0}】:止访问:重新进入队列{1}", word.Keyword.Name, CrawlerErrorDefine.VifCodeErr));
                    autoBid.PrintLog(string.Format("【{0}】进入队列", word.Keyword.Name));
                    break;
                case CrawlerErrorDefine.TimeOut:
                case "40001":
                    autoBid.NeedCheckNetwork = true;
                    word.BidData.DetailInfoCode = DetailInfo.TimeOut;
                    word.BidData.RunTime = DateTime.Now.AddSeconds((CommonConfigManager.CommonConfig.PriceEffectTime));
                    autoBid.ReAutoBidIntoQueue(word);
                    autoBid.PrintDebugLog(string.Format("【{0}】访问超时:等待重新进入队列{1}", word.Keyword.Name, CrawlerErrorDefine.NetworkErr));
                    autoBid.PrintLog(string.Format("【{0}】进入队列", word.Keyword.Name));
                    break;
                case CrawlerErrorDefine.OffenAccess:
                    // The sleep holds up the calling thread for 2 seconds before the word is
                    // re-queued with RunTime set to now.
                    Thread.Sleep(2000);
                    word.BidData.DetailInfoCode = DetailInfo.UnableAccessServer;
                    word.BidData.RunTime = DateTime.Now;
                    autoBid.ReAutoBidIntoQueue(word);
                    autoBid.PrintLog(string.Format("【{0}】进入队列", word.Keyword.Name));
                    autoBid.PrintDebugLog(string.Format("【{0}】访问频繁:重新进入队列{1}", word.Keyword.Name, CrawlerErrorDefine.OffenAccess));
                    break;
                case CrawlerErrorDefine.InvalidCookie:
                    //20003为Coocie无效；重新进队列
                    word.BidData.DetailInfoCode = DetailInfo.InvalidToken;
                    word.BidData.RunTime = DateTime.Now;
                    autoBid.ReAutoBidIntoQueue(word);
                    autoBid.PrintLog(string.Format("【{0}】进入队列", word.Keyword.Name));
                    autoBid.PrintDebugLog(string.Format("【{0}】Cookie失效:重新进入队列{1}", word.Keyword.Name, CrawlerErrorDefine.NetworkErr));
                    break;
                case CrawlerErrorDefine.InvalidArea:
                    //10003为地域ID无效，结束竞价；
                    word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                    word.BidData.DetailInfoCode = DetailInfo.InvalidArea;
                    word.BidData.DetailInfoMsg = "Invalid Area";
                    word.BidData.PositionType = -1;
                    word.BidData.logs.Add(autoBid.BuiledLog(word, (int)LogStatus.InvalidArea));
                    autoBid.PrintLog(string.Format("【{0}】完成:结束竞价", word.Keyword.Name));
                    autoBid.PrintDebugLog(string.Format("【{0}】爬虫无效地域:结束竞价{2}{1}；结束竞价", word.Keyword.Name, CrawlerErrorDefine.InvalidArea, CommonCenter.GetVALNOTRARegionById(autoBid.Task.RegionParentApiId, autoBid.Task.RegionChildAjaxId).Name));
                    autoBid.WordCompletedHandle(word);
                    break;
                case CrawlerErrorDefine.OtherCrawlerErr:
                    word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                    word.BidData.DetailInfoCode = DetailInfo.UnableExpected;
                    word.BidData.DetailInfoMsg = "Unkown Error";
                    word.BidData.PositionType = -1;
                    word.BidData.logs.Add(autoBid.BuiledLog(word, (int)LogStatus.PositionFailed));
                    autoBid.PrintLog(string.Format("【{0}】完成:结束竞价", word.Keyword.Name));
                    autoBid.PrintDebugLog(string.Format("【{0}】爬虫页面出现问题:结束竞价{1}", word.Keyword.Name, CrawlerErrorDefine.OtherCrawlerErr));
                    autoBid.WordCompletedHandle(word);
                    break;
                case CrawlerErrorDefine.InvalidArgument:
                    word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                    word.BidData.DetailInfoCode = DetailInfo.UnableExpected;
                    word.BidData.DetailInfoMsg = "Invaild Argument";
                    word.BidData.PositionType = -1;
                    word.BidData.logs.Add(autoBid.BuiledLog(word, (int)LogStatus.PositionFailed));
                    autoBid.PrintLog(string.Format("【{0}】完成:结束竞价", word.Keyword.Name));
                    autoBid.PrintDebugLog(string.Format("【{0}】爬虫无效参数:结束竞价{1}、", word.Keyword.Name, CrawlerErrorDefine.InvalidArgument));
                    autoBid.WordCompletedHandle(word);
                    break;
                case CrawlerErrorDefine.NullOrEmpty:
                    word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                    word.BidData.DetailInfoCode = DetailInfo.UnableExpected;
                    word.BidData.DetailInfoMsg = "Null or Empty";
                    word.BidData.PositionType = -1;
                    word.BidData.logs.Add(autoBid.BuiledLog(word, (int)LogStatus.PositionFailed));
                    autoBid.PrintLog(string.Format("【{0}】完成:结束竞价", word.Keyword.Name));
                    autoBid.PrintDebugLog(string.Format("【{0}】爬虫页面为Null or Empty:结束竞价{1}", word.Keyword.Name, CrawlerErrorDefine.NullOrEmpty));
                    autoBid.WordCompletedHandle(word);
                    break;
                default:
                    break;
            }
            word.BidData.Running = false;
        }
        /// <summary>
          /// 排名处理
          /// </summary>
          /// <param name="word"></param>
          /// <param name="item"></param>
        private static void PositionHandle(AutoBid autoBid, AutoBidKeyword word, CrawlerResultBase item) {
            // Stores one crawled position. Right-side ranks are shifted by 10, so right rank 3
            // becomes 13 while left or head rank 3 stays 3; group ad ranks follow the same rule.
            // The original position type is filled only while it is negative, and the original
            // position only while it is 0 or less, so the first crawl fixes both for later rounds.
            word.BidData.PositionType = (int)item.AdPositionItem.Value.PostionType;
            word.BidData.CurrentPosition = item.AdPositionItem.Value.PostionType == PositionType.Right ? item.AdPositionItem.Value.Rank + 10 : item.AdPositionItem.Value.Rank;

            word.BidData.OriginalPositionType = word.BidData.OriginalPositionType >= 0 ? word.BidData.OriginalPositionType : word.BidData.PositionType;
            word.BidData.OriginalPosition = word.BidData.OriginalPosition > 0 ? word.BidData.OriginalPosition : word.BidData.CurrentPosition;

            word.BidData.DetailInfoCode = DetailInfo.Nomal;
            word.BidData.DetailInfoMsg = "";
            // Competitor domains are the display URLs of the ads just before and after this one,
            // with an empty string where there is none; the first pair seen is kept as
            // OriginalBeforeNextDomain.
            word.PcCompetitorDomain = new string[] { item.AdPositionItem.LastItem == null ? string.Empty : (item.AdPositionItem.LastItem.DisplayUrl), (item.AdPositionItem.NextItem == null ? string.Empty : item.AdPositionItem.NextItem.DisplayUrl) };

            // GroupPosition is rebuilt from scratch on each crawl and left empty when there are no
            // group ads.
            word.BidData.GroupPosition = new List<int>();
            if (item.GroupAdItems != null) {
                foreach (var group in item.GroupAdItems) {
                    word.BidData.GroupPosition.Add(group.PostionType == PositionType.Right ? (group.Rank + 10) : group.Rank);
                }
            }
            if (word.BidData.OriginalBeforeNextDomain == null) {
                word.BidData.OriginalBeforeNextDomain = word.PcCompetitorDomain;
            }

            // The mobile distribution holds two counts, top and right, while the PC distribution
            // holds three: left, top and right. The device original fields count only values above
            // 0 as set, whereas the shared original type counts 0 as set.
            if (autoBid.Task.BidDevice == BidDevice.Mobile) {
                word.PcAdDistribution = new int[] { item.TopCount, item.RightCount };

                word.MoblieCurrentPosition = word.BidData.CurrentPosition;
                word.MoblieCurrentPositionType = word.BidData.PositionType;

                word.MoblieOriginalPositionType = word.MoblieOriginalPositionType > 0 ? word.MoblieOriginalPositionType : word.BidData.PositionType;
                word.MoblieOriginalPosition = word.MoblieOriginalPosition > 0 ? word.MoblieOriginalPosition : word.BidData.OriginalPosition;
            }
            else {
                word.PcAdDistribution = new int[] { item.LeftCount, item.TopCount, item.RightCount };

                word.PcCurrentPositionType = word.BidData.PositionType;

                word.PcCurrentPosition = word.BidData.CurrentPosition;

                word.PcOriginalPositionType = word.PcOriginalPositionType > 0 ? word.PcOriginalPositionType : word.BidData.PositionType;
                word.PcOriginalPosition = word.PcOriginalPosition > 0 ? word.PcOriginalPosition : word.BidData.OriginalPosition;
            }
            autoBid.PrintDebugLog($"【{word.Keyword.Name}】排名:{(word.BidData.PositionType == (int)PositionType.Left ? "左" : word.BidData.PositionType == (int)PositionType.Head ? "顶" : word.BidData.PositionType == (int)PositionType.Right ? "右" : word.BidData.PositionType.ToString())}:{word.BidData.CurrentPosition}");
        }
        /// <summary>
          /// 无展示
          /// </summary>
          /// <param name="word"></param>
        private static void NoShowHandle(AutoBid autoBid, AutoBidKeyword word) {
            // Records a crawl that found no ad shown: position type 0, a NoShow position and empty
            // competitor domains, with the originals filled as in PositionHandle. On the first
            // round, with no logs, the bid goes straight to the ceiling from
            // CeilingPriceOfNotDesiredPosition and the word is put on the upload list without
            // asking the strategy. Later rounds log the no-show and let ComputingBid choose.
            word.BidData.PositionType = 0;

            word.BidData.CurrentPosition = PositionValue.NoShow;
            word.BidData.DetailInfoCode = DetailInfo.NoImpression;
            word.BidData.DetailInfoMsg = "No Impression";
            word.PcCompetitorDomain = new string[] { string.Empty, string.Empty };
            if (word.BidData.OriginalBeforeNextDomain == null) {
                word.BidData.OriginalBeforeNextDomain = new string[] { string.Empty, string.Empty };
            }

            word.BidData.OriginalPositionType = word.BidData.OriginalPositionType >= 0 ? word.BidData.OriginalPositionType : word.BidData.PositionType;
            word.BidData.OriginalPosition = word.BidData.OriginalPosition > 0 ? word.BidData.OriginalPosition : word.BidData.CurrentPosition;

            if (autoBid.Task.BidDevice == BidDevice.Mobile) {
                word.MoblieCurrentPosition = word.BidData.CurrentPosition;
                word.MoblieCurrentPositionType = word.BidData.PositionType;

                // The mobile original type here counts 0 as set, while the PC branch below needs a
                // value above 0.
                word.MoblieOriginalPositionType = word.MoblieOriginalPositionType >= 0 ? word.MoblieOriginalPositionType : word.BidData.PositionType;
                word.MoblieOriginalPosition = word.MoblieOriginalPosition > 0 ? word.MoblieOriginalPosition : word.BidData.OriginalPosition;
            }
            else {
                word.PcCurrentPositionType = word.BidData.PositionType;
                word.PcCurrentPosition = word.BidData.CurrentPosition;

                word.PcOriginalPositionType = word.PcOriginalPositionType > 0 ? word.PcOriginalPositionType : word.BidData.PositionType;
                word.PcOriginalPosition = word.PcOriginalPosition > 0 ? word.PcOriginalPosition : word.BidData.OriginalPosition;
            }

            autoBid.PrintDebugLog($"【{word.Keyword.Name}】爬虫错误结束:解析返回item.AdPositionIte==null;无展示认为是很低的排名；直接去竞价");
            if (word.BidData.logs.Count < 1) {
                int desiredPosition;
                var max = autoBid.CeilingPriceOfNotDesiredPosition(out desiredPosition);
                word.BidData.NewBid = max;
                word.BidData.MemoryDesiredPosition = desiredPosition;
                word.BidData.MemoryMaxBid = word.BidData.NewBid;
                word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;
                autoBid.PrintDebugLog(string.Format("【{0}】无展示取值{1}:{2}", word.Name, word.BidData.OriginalBid, word.BidData.MemoryOriginalMaxBid));
                word.BidData.logs.Add(autoBid.BuiledLog(word));
                autoBid.WordChangedHandle(word);

                autoBid.autoBidUpload.WatingWords.Add(word);
                return;
            }
            word.BidData.logs.Add(autoBid.BuiledLog(word));
            autoBid.WordChangedHandle(word);
            word.BidData.ApiNoShowTryTimes = 0;
            autoBid.autoBidStrategy.ComputingBid(word);
        }
        /// <summary>
          /// 爬虫搜索无效处理
          /// </summary>
          /// <param name="autoBid"></param>
          /// <param name="word"></param>
        private static bool FirstInvalidSearchHandle(AutoBid autoBid, AutoBidKeyword word) {
            // Handles a first round for a keyword whose status marks the search invalid:
            // InvalidNotMatched on any device, MobileInvalidSearch only on mobile tasks,
            // InvalidSearch only on PC tasks. With no logs yet, it prices the word without
            // crawling and returns true; otherwise it returns false and the word is crawled. An
            // exception is logged and rethrown to IntoCrawler, which logs it and moves to the next
            // word.
            try {
                if (word.Keyword.Status == WordStatus.InvalidNotMatched
                    || (word.Keyword.Status == WordStatus.MobileInvalidSearch && autoBid.Task.BidDevice == BidDevice.Mobile)
                    || (word.Keyword.Status == WordStatus.InvalidSearch && autoBid.Task.BidDevice == BidDevice.PC)) {
                    //第一次搜索无效,不爬虫直接去竞价
                    if (word.BidData.logs.Count < 1) {
                        int desiredPosition;
                        var max = autoBid.CeilingPriceOfNotDesiredPosition(out desiredPosition);
                        // Under a pending review the desired position from the ceiling call is not
                        // stored, so MemoryDesiredPosition keeps its earlier value.
                        if (word.BidData.ReviewStatus == ReviewStatus.WaitingReview) {
                            autoBid.PrintLog(string.Format("【{0}】[复查]开始调整...", word.Keyword.Name));
                        }
                        else {
                            autoBid.PrintLog(string.Format("【{0}】开始调整... ", word.Keyword.Name));
                            word.BidData.MemoryDesiredPosition = desiredPosition;
                        }
                        autoBid.PrintDebugLog($"【{word.Keyword.Name}】{word.BidData.BidPric}");

                        word.BidData.MemoryMaxBid = max;
                        word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;
                        autoBid.PrintDebugLog(string.Format("【{0}】第一无效取值{1}:{2}", word.Name, word.BidData.OriginalBid, word.BidData.MemoryOriginalMaxBid));
                        word.BidData.CurrentPosition = PositionValue.NoShow;
                        // The price advisor gets the current bid, a NoShow position, the ceiling
                        // as MaxBid, and the stored minimum and target; the ceiling is computed a
                        // second time for MaxBid.
                        var bidUnit = new BidUnit() {
                            WordId = word.KeywordId,
                            Price = Convert.ToDecimal(word.BidData.BidPric),
                            Position = word.BidData.CurrentPosition,
                            BeforeNextDomain = word.PcCompetitorDomain,
                            MaxBid = Convert.ToDecimal(autoBid.CeilingPriceOfNotDesiredPosition(out desiredPosition)),
                            MinBid = Convert.ToDecimal(word.BidData.MemoryMinBid),
                            TargetPosition = word.BidData.MemoryDesiredPosition,
                            Precision = word.BidData.Precesion
                        };
                        // Because the position was just set to NoShow, both branches leave
                        // CurrentPosition at int.MaxValue for the precision step.
                        if (word.BidData.CurrentPosition > 0) {
                            word.BidData.CurrentPosition = word.BidData.CurrentPosition != PositionValue.NoShow ? word.BidData.CurrentPosition : int.MaxValue;
                        }
                        else {
                            word.BidData.CurrentPosition = int.MaxValue;
                        }

                        // Only a Continue suggestion replaces the bid and the memory maximum with
                        // the advised price; any other suggestion keeps the ceiling.
                        var best = autoBid.priceBest.GetBestPrice(bidUnit);
                        if (best.SuggestResult == Suggest.Continue) {
                            word.BidData.NewBid = Convert.ToSingle(best.Price);
                            word.BidData.MemoryMaxBid = word.BidData.NewBid;
                        }
                        word.BidData.IsFirst = false;
                        AutoBidPrecision.BinaryPrecisionHandle(word, autoBid);

                        // Whatever the precision step leaves in NewBid, the bid sent is
                        // MemoryMaxBid. After that, InvalidSearchHandle resets the position fields
                        // to NoShow.
                        word.BidData.NewBid = word.BidData.MemoryMaxBid;
                        InvalidSearchHandle(autoBid, word);
                        // When the current price already equals the ceiling and the word is marked
                        // succeeded, the reason becomes OverTheLimited.
                        if (word.BidData.BidPric == word.BidData.MemoryMaxBid && word.BidData.Status == AutoBidKeywordStatus.Succeeded) {
                            word.BidData.DetailInfoCode = DetailInfo.OverTheLimited;
                        }
                        word.BidData.logs.Add(autoBid.BuiledLog(word, (int)LogStatus.InvalidSearch));
                        autoBid.PrintDebugLog($"【{word.Keyword.Name}】搜索无效:不爬虫、直接去竞价");
                        autoBid.PrintDebugLog($"【{word.Keyword.Name}】NewPrice：{word.BidData.NewBid}");
                        autoBid.WordChangedHandle(word);
                        autoBid.autoBidUpload.WatingWords.Add(word);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex) {
                autoBid.PrintDebugLog($"【{word.Keyword.Name}】FirstInvalidSearchHandle{ex.Message}");
                throw ex;
            }
        }

        /// <summary>
        /// Writes the invalid-search state: position type 0, NoShow, KeywordInvalidSearch and empty
        /// competitor domains. Originals are kept once set, with type at 0 or above and position
        /// above 0. Here the device originals fall back to CurrentPosition rather than
        /// OriginalPosition.
        /// </summary>
        private static void InvalidSearchHandle(AutoBid autoBid, AutoBidKeyword word) {
            word.BidData.PositionType = 0;
            word.BidData.CurrentPosition = PositionValue.NoShow;
            word.BidData.DetailInfoCode = DetailInfo.KeywordInvalidSearch;
            word.BidData.DetailInfoMsg = "搜索无效";
            word.PcCompetitorDomain = new string[] { string.Empty, string.Empty };
            if (word.BidData.OriginalBeforeNextDomain == null) {
                word.BidData.OriginalBeforeNextDomain = new string[] { string.Empty, string.Empty };
            }

            word.BidData.OriginalPositionType = word.BidData.OriginalPositionType >= 0 ? word.BidData.OriginalPositionType : word.BidData.PositionType;
            word.BidData.OriginalPosition = word.BidData.OriginalPosition > 0 ? word.BidData.OriginalPosition : word.BidData.CurrentPosition;

            if (autoBid.Task.BidDevice == BidDevice.Mobile) {
                word.MoblieCurrentPosition = word.BidData.CurrentPosition;
                word.MoblieCurrentPositionType = word.BidData.PositionType;
                word.MoblieOriginalPositionType = word.MoblieOriginalPositionType >= 0 ? word.MoblieOriginalPositionType : word.BidData.PositionType;
                word.MoblieOriginalPosition = word.MoblieOriginalPosition > 0 ? word.MoblieOriginalPosition : word.BidData.CurrentPosition;
            }
            else {
                word.PcCurrentPositionType = word.BidData.PositionType;
                word.PcCurrentPosition = word.BidData.CurrentPosition;
                word.PcOriginalPositionType = word.PcOriginalPositionType >= 0 ? word.PcOriginalPositionType : word.BidData.PositionType;
                word.PcOriginalPosition = word.PcOriginalPosition > 0 ? word.PcOriginalPosition : word.BidData.CurrentPosition;
            }
        }
        /// <summary>
        /// 爬虫搜索无效处理
        /// </summary>
        /// <param name="autoBid"></param>
        /// <param name="word"></param>
        private static bool AgainInvalidSearchHandle(AutoBid autoBid, AutoBidKeyword word) {
            // Ends a later round for a keyword still marked invalid for this device, when it has
            // logs and now ranks 1 to 90, counting right ranks shifted by 10. BackOrginalPrice
            // runs before the ceiling comparison, so OverTheLimited is judged on the price as it
            // stands afterwards. The word then goes to the upload list and true stops
            // CallBackHandle; otherwise false lets bidding continue.
            if (word.Keyword.Status == WordStatus.InvalidNotMatched
                   || (word.Keyword.Status == WordStatus.MobileInvalidSearch && autoBid.Task.BidDevice == BidDevice.Mobile)
                   || (word.Keyword.Status == WordStatus.InvalidSearch && autoBid.Task.BidDevice == BidDevice.PC)) {
                if (word.BidData.logs.Count >= 1 &&
                    word.BidData.CurrentPosition > 0 &&
                    word.BidData.CurrentPosition < 91
                    ) {
                    word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                    word.BidData.DetailInfoCode = DetailInfo.KeywordInvalidSearch;
                    word.BidData.DetailInfoMsg = "";
                    autoBid.BackOrginalPrice(word);
                    if (word.BidData.BidPric == word.BidData.MemoryMaxBid) {
                        word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                        word.BidData.DetailInfoCode = DetailInfo.OverTheLimited;
                    }
                    autoBid.PrintDebugLog($"【{word.Keyword.Name}】再一次搜索无效，有排名:结束竞价");
                    autoBid.PrintDebugLog($"【{word.Keyword.Name}】价格回滚：{word.BidData.NewBid}");
                    word.BidData.logs.Add(autoBid.BuiledLog(word, (int)LogStatus.InvalidSearch));
                    autoBid.autoBidUpload.WatingWords.Add(word);
                    return true;
                }
            }
            return false;
        }
    }
}
