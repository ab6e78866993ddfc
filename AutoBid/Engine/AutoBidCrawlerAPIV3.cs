/*
 * Gets search-rank results from the API for a batch of auto-bid keywords and turns each keyword
 * into a recorded position, a finished word, a requeue or a next bid. IntoCrawler submits the
 * batch asynchronously, and GetRankCompleted runs later as its callback. The callback falls back
 * to AutoBidCrawler when the API result is an error or has no ad list. Otherwise it matches each
 * keyword's ads to the account's domains through GetCrawlerResult and GetMatchedItem. Matched
 * words pass through PositionHandle, the invalid-search check and the review stage before the
 * strategy computes a bid. Unmatched words go to NoShowHandle. All state lives on the shared
 * AutoBid object and on each word's BidData.
 */
using VALNOTRA.Autobid.Common;
using VALNOTRA.Autobid.Common.Common;
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.BaiduApiRank.Service;
using VALNOTRA.Common;
using VALNOTRA.CrawlerComm;
using VALNOTRA.CrawlerEngine.Entity;
using VALNOTRA.CrawlerEngine.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VALNOTRA.Autobid.Common.TaskModel;

namespace VALNOTRA.AutoBid.Engine
{
    /// <summary>
    /// 竞价排名的搜索结果爬虫
    /// </summary>
    internal static class AutoBidCrawlerAPIV3
    {
        /// <summary>
        /// 爬去排名队列u
        /// </summary>
        /// <param name="autoBid"></param>
        /// <param name="words"></param>
        public static void IntoCrawler(AutoBid autoBid, List<AutoBidKeyword> words)
        {
            // Logs the start for each word, builds one API rank request for the whole batch, and
            // submits it. The result comes back through GetRankCompleted, with the same autoBid
            // and words captured in the callback.
            try
            {
                foreach (AutoBidKeyword word in words)
                {
                    autoBid.PrintLog(string.Format("【{0}】开始调整...", word.Keyword.Name));
                }

                // Keywords are sent by Name, and results are matched back by that name, ignoring
                // case.
                ApiRankRequest req = new ApiRankRequest
                {
                    RequestCallBack = r => GetRankCompleted(r, autoBid, words),
                    AccountId = autoBid.AccountData.ID,
                    DeviceCode = autoBid.Task.BidDevice == BidDevice.PC ? ApiRankDevice.PC : ApiRankDevice.Mobile,
                    Keywords = words.Select(w => w.Name).ToList(),
                    RegionApiCode = CommonCenter.GetVALNOTRARegionById(autoBid.Task.RegionParentApiId, autoBid.Task.RegionChildAjaxId).ApiId,
                    TaskId = autoBid.Task.Id,
                };
                // Submission is asynchronous, so this method returns before any ranking is known.
                ApiRankCrawlerService.IntoAysncApiCrawler(req);
            }
            catch (Exception ex)
            {
                // Errors while building or submitting the request are logged per word and to the
                // default logger; they are not rethrown.
                foreach (AutoBidKeyword word in words)
                {
                    autoBid.PrintDebugLog(string.Format("【{0}】开始调整异常{1}", word.Keyword.Name, ex.Message));
                }
                LogHandlerService.DefaultLogger.WriteLog(ex);
            }
        }



        /// <summary>
        /// 查询关键词排名（全部）
        /// </summary>
        /// <param name="request"></param>
        private static void GetRankCompleted(ApiRankRequest request, AutoBid autoBid, List<AutoBidKeyword> words)
        {
            //剩余query量是否足够，不足则自动切换到爬虫方式查排名
            if (request.Result.LeftQuota < 100)
                autoBid.IntoAPI3 = false;//动态切换为爬虫方式，用来抓取排名
            // The quota check above only changes IntoAPI3; this batch is still handled from the
            // current result (LeftQuota 99 clears the flag, 100 leaves it). An API error or a
            // missing ad list sends the whole batch to AutoBidCrawler and returns before the
            // thread-count decrement below.
            if (request.Result.Error != null || request.Result.ApiAdResults == null)
            {
                for (int i = 0; i < words.Count; i++)
                {
                    var word = words[i];
                    autoBid.PrintDebugLog(string.Format("【{0}】{1}_{2}", word.Keyword.Name, request.Result.Error != null ? ("error:" + request.Result.Error.ToString()) : "", request.Result.ApiAdResults == null ? "result.ApiAdResults==null" : ""));
                    autoBid.PrintDebugLog(string.Format("【{0}】API错误进爬虫", word.Keyword.Name));
                }
                AutoBidCrawler.IntoCrawler(autoBid, words);
                return;
            }

            foreach (AutoBidKeyword item in words)
            {
                // Lowers the task's thread counter once per word in the batch, atomically through
                // Interlocked. Example: a batch of 5 words lowers it by 5.
                Interlocked.Decrement(ref autoBid.OneTaskAutoBidThreadsCount);
            }
            // With IsSpecifiedDomains, only the user's domains count. Otherwise account and user
            // domains are merged, and Union drops duplicates. Null arrays count as empty. Example:
            // account {a.com} and user {a.com, b.com} give {a.com, b.com}.
            var domains = autoBid.AccountData.IsSpecifiedDomains ? (autoBid.AccountData.UserSettingDomain ?? new string[0]).ToList() : (autoBid.AccountData.AccountDomains ?? new string[0]).Union(autoBid.AccountData.UserSettingDomain ?? new string[0]).ToList();
            // A null group-domain set becomes an empty list, which GetCrawlerResult skips.
            var groupDomain = autoBid.Task.GroupDomain != null ? autoBid.Task.GroupDomain.ToList() : new List<string>();
            for (int i = 0; i < words.Count; i++)
            {
                AutoBidKeyword word = words[i];
                // A keyword missing from the API results is handled as not shown.
                var item = request.Result.ApiAdResults.FirstOrDefault(r => r.Keyword.Equals(word.Name, StringComparison.InvariantCultureIgnoreCase));
                if (item == null)
                {
                    autoBid.PrintDebugLog(string.Format("【{0}】apiResult==null", word.Keyword.Name));
                    NoShowHandle(autoBid, word);
                    continue;
                }
                autoBid.PrintDebugLog(string.Format("【{0}】爬虫A结束", word.Keyword.Name));

                // The price is refreshed before BidPric is logged and later compared with the
                // ceiling.
                autoBid.UpdatePrice(word);

                autoBid.PrintDebugLog(string.Format("【{0}】", word.Name) + word.BidData.BidPric);

                // Specified domains use Accurate, which allows only normalized exact URL matches.
                // Other accounts use Extensive, which adds the substring fallbacks in
                // GetMatchedItem.
                CrawlerResultBase crawlerResult = GetCrawlerResult(item, domains, groupDomain, autoBid.AccountData.IsSpecifiedDomains ? Matchtype.Accurate : Matchtype.Extensive);

                // If no ad position matched the account's domains, the word is handled as not
                // shown.
                if (crawlerResult == null || crawlerResult.AdPositionItem == null)
                {
                    NoShowHandle(autoBid, word);
                    continue;
                }
                else
                {
                    // A matched ad with rank 0 ends the word at once, as Succeeded with
                    // UnableExpected and PositionType -1, without bidding.
                    if (crawlerResult.AdPositionItem.Value.Rank == 0)
                    {
                        word.BidData.PositionType = -1;
                        word.BidData.CurrentPosition = PositionValue.NoShow;
                        word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                        word.BidData.DetailInfoCode = DetailInfo.UnableExpected;
                        word.BidData.DetailInfoMsg = "Rank is null";
                        word.BidData.Running = false;
                        autoBid.PrintDebugLog(string.Format("【{0}】爬虫错误结束:item.AdPositionItem.Value.Rank==0；结束竞价", word.Keyword.Name));
                        autoBid.WordCompletedHandle(word);
                        continue;//排名是null的一定不是需要检测的有效域名，故
                    }

                    // A real position resets the no-show retry counter that NoShowHandle uses.
                    word.BidData.ApiNoShowTryTimes = 0;

                    PositionHandle(autoBid, word, crawlerResult);

                    // A true result means the word was rolled back and queued for upload, so
                    // nothing more is done with it here.
                    if (AgainInvalidSearchHandle(autoBid, word))
                        continue;

                    if (word.BidData.ReviewStatus == ReviewStatus.WaitingReview)
                    {
                        //复查阶段，
                        word.BidData.ReviewStatus = ReviewStatus.Review;

                        // Bidding resumes only when the current position is worse (a larger
                        // number) than the desired one and lies between 1 and 90. Example: desired
                        // 3 and current 5 rebids, while current 2 or 95 finishes the word. A rebid
                        // is capped at the ceiling price and starts from the keyword's own price.
                        if (word.BidData.CurrentPosition > word.BidData.MemoryDesiredPosition && word.BidData.CurrentPosition > 0 && word.BidData.CurrentPosition < 91)
                        {
                            int p;
                            // The position returned through p is not used here; only the ceiling
                            // price is kept.
                            word.BidData.MemoryMaxBid = autoBid.CeilingPriceOfNotDesiredPosition(out p);
                            word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;
                            autoBid.PrintDebugLog(string.Format("【{0}】复查取值{1}:{2}", word.Name, word.BidData.OriginalBid, word.BidData.MemoryOriginalMaxBid));

                            //如果需要调整，那么从账户的最低出价上涨，直到到达期望排名
                            word.BidData.MemoryMinBid = word.Keyword.Price;
                            autoBid.PrintDebugLog(string.Format("【{0}】[复查]需要竞价", word.Keyword.Name));
                        }
                        else
                        {
                            // The word finishes as Succeeded with no further bid.
                            word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                            word.BidData.DetailInfoCode = DetailInfo.Nomal;
                            word.BidData.DetailInfoMsg = string.Empty;
                            word.BidData.Running = false;

                            autoBid.PrintDebugLog(string.Format("【{0}】[复查]不需要竞价", word.Keyword.Name));
                            autoBid.WordCompletedHandle(word);
                            continue; //接下去不运行
                        }
                    }
                    // Once cancel is positive, the word is skipped in its current state: it is
                    // neither bid nor marked complete.
                    if (autoBid.cancel > 0)
                        continue;
                    //计算出价
                    autoBid.WordChangedHandle(word);

                    // First round only (no logs yet): a current bid above the ceiling is cut to
                    // the ceiling in one step and queued, and the strategy is skipped. Example:
                    // bid 5.0 with ceiling 3.2 sets NewBid to 3.2 and the desired position to the
                    // returned maxPosition.
                    if (word.BidData.logs.Count <= 0)
                    {
                        int maxPosition;

                        float price = autoBid.CeilingPriceOfNotDesiredPosition(out maxPosition);
                        if (word.BidData.BidPric > price)
                        {
                            autoBid.PrintDebugLog(string.Format("【{0}】原始价格{1}大于最高限价{2}，一步最高限价{2}", word.Name, word.BidData.BidPric, price));
                            word.BidData.MemoryDesiredPosition = maxPosition;
                            OneStepHighestPrice(word, price, autoBid);
                            continue;
                        }
                    }
                    // Every other word gets its next bid from the strategy.
                    autoBid.autoBidStrategy.ComputingBid(word);
                }
            }
        }

        /// <summary>
        /// 爬虫结果
        /// </summary>
        /// <param name="apiResult">api结果</param>
        /// <param name="DomainList"></param>
        /// <param name="GroupDomainList"></param>
        /// <param name="matchType"></param>
        /// <returns></returns>
        internal static CrawlerResultBase GetCrawlerResult(ApiAdResult apiResult, List<string> DomainList, List<string> GroupDomainList, Matchtype matchType)
        {
            // A BaiduCrawlerResult is always created, so the type check below always holds and
            // non-empty results get their deep-link and brand items.
            CrawlerResultBase crawlerResult = new BaiduCrawlerResult();
            //添加所有项
            crawlerResult.AllAdItems = apiResult.AllAdItems;

            //如果存在指定网址
            if (DomainList != null && DomainList.Any())
            {
                // Matching runs on the full ad list before that list may be dropped below.
                crawlerResult.AdPositionItem = GetMatchedItem(crawlerResult.AllAdItems, DomainList, matchType);
            }

            if (GroupDomainList != null && GroupDomainList.Any())
            {
                crawlerResult.GroupAdItems = GetMatchedGroupItem(crawlerResult.AllAdItems, GroupDomainList);
            }

            //如果提交的所有项列表为空
            if (crawlerResult.AllAdItems.Count == 0)
            {
                // An empty ad list returns early, leaving the counts and the deep-link and brand
                // items unset.
                return crawlerResult;
            }

            //添加深度推广项
            if (crawlerResult is BaiduCrawlerResult)
            {
                BaiduCrawlerResult bResult = crawlerResult as BaiduCrawlerResult;
                bResult.DeepLinkItem = GetDeepLinkAdItem(crawlerResult.AllAdItems);
                bResult.BrandAdItem = GetBrandPromotionItem(crawlerResult.AllAdItems);
            }

            // The left, right and top ad counts are copied straight from the API result.
            crawlerResult.LeftCount = apiResult.LeftCount;
            crawlerResult.RightCount = apiResult.RightCount;
            crawlerResult.TopCount = apiResult.TopCount;
            //删除结果的html，为了节约内存使用
            crawlerResult.Html = null;

            if (DomainList != null && DomainList.Any())
            {
                // When domains were matched, the full list is dropped and only the matched items
                // remain; without domains, the list is kept.
                crawlerResult.AllAdItems = null;
            }
            return crawlerResult;
        }

        /// <summary>
        /// 获取匹配的项（左顶右）
        /// </summary>
        /// <param name="result"></param>
        /// <param name="DomainList"></param>
        /// <param name="matchType"></param>
        /// <returns></returns>
        private static AdPositionItem GetMatchedItem(List<AdInformation> result, List<string> DomainList, Matchtype matchType)
        {
            // Only Left, Head and Right ads are considered. They are ordered Left, then Head, then
            // Right, and then by rank, and the first hit becomes the account's position.
            AdPositionItem item = null;

            IOrderedEnumerable<AdInformation> orderedItems = result.Where(p => DomainList.Exists(d =>
            {
                string temp = d.Trim().Trim('/').ToLower().StartsWith("www.") ? (d.Trim().Trim('/').ToLower().Substring(4)) : d.Trim().Trim('/').ToLower();

                return temp == (p.DisplayUrl.Trim().Trim('/').ToLower().StartsWith("www.") ? p.DisplayUrl.Trim().Trim('/').ToLower().Substring(4) : p.DisplayUrl.Trim().Trim('/').ToLower());
            })
            && DicSort.Keys.Contains(p.PostionType)).OrderBy(p => DicSort[p.PostionType]).ThenBy(p => p.Rank);

            if (matchType == Matchtype.Extensive)
            {
                if (!orderedItems.Any())
                {
                    // First Extensive fallback: the display URL contains "." plus the domain, so
                    // domain "example.com" matches "m.example.com/page". No www or slash stripping
                    // happens here.
                    orderedItems = result.Where(p => DomainList.Exists(d => p.DisplayUrl.ToLower().Trim().Contains(@"." + d.Trim().ToLower())) && DicSort.Keys.Contains(p.PostionType)).OrderBy(p => DicSort[p.PostionType]).ThenBy(p => p.Rank);
                }

                if (!orderedItems.Any())
                {
                    // Second fallback: the domain contains the non-empty display URL, so display
                    // URL "example.com" matches domain "shop.example.com".
                    orderedItems = result.Where(p => DomainList.Exists(d => d.Trim().ToLower().Contains(p.DisplayUrl.ToLower().Trim())) && DicSort.Keys.Contains(p.PostionType) && !string.IsNullOrEmpty(p.DisplayUrl.ToLower().Trim())).OrderBy(p => DicSort[p.PostionType]).ThenBy(p => p.Rank);
                }
            }

            if (orderedItems.Count() != 0)
            {
                var itemFirst = orderedItems.First();
                item = new AdPositionItem { Value = itemFirst };
                // Neighbours are taken from ads of the same position type, sorted by rank.
                List<AdInformation> list = result.Where(p => itemFirst.PostionType == p.PostionType).OrderBy(p => p.Rank).ToList<AdInformation>();
                // Example: left ads ranked 1 to 4 with a match at rank 2 give rank 1 as LastItem
                // and rank 3 as NextItem. A match at rank 1 has no LastItem, and a match at rank 4
                // has no NextItem.
                item.LastItem = (itemFirst.Rank == 1) ? null : list.Find(p => p.Rank == itemFirst.Rank - 1);
                item.NextItem = (itemFirst.Rank == list.Count) ? null : list.Find(p => p.Rank == itemFirst.Rank + 1);
            }

            // Null when nothing matched.
            return item;
        }

        /// <summary>
        /// 获取匹配的组域名
        /// </summary>
        /// <param name="result"></param>
        /// <param name="groupDomains"></param>
        /// <returns></returns>
        private static List<AdInformation> GetMatchedGroupItem(List<AdInformation> result, List<string> groupDomains)
        {
            // Missing or all-blank group domains, or an empty result, return null. Otherwise a
            // list is returned, which may be empty.
            if (groupDomains == null || groupDomains.All(p => p.Trim() == string.Empty))
            {
                return null;
            }

            if (result == null || result.Count == 0)
            {
                return null;
            }

            // Uses the same position filter and ordering as GetMatchedItem, so group positions
            // come out Left, then Head, then Right.
            var adItems = result.Where(p => DicSort.Keys.Contains(p.PostionType)).OrderBy(p => DicSort[p.PostionType]).ThenBy(p => p.Rank).ToList();

            if (adItems.Count == 0)
            {
                return null;
            }

            return adItems.Where(p => IsMatchedGroupItem(p.DisplayUrl, groupDomains)).ToList();
        }


        /// <summary>
        /// 检查返回值是否在域名组中
        /// </summary>
        /// <param name="displayUrl"></param>
        /// <param name="groupDomains"></param>
        /// <returns></returns>
        private static bool IsMatchedGroupItem(string displayUrl, List<string> groupDomains)
        {
            List<string> targetURLs = groupDomains.Select(p => p.Trim().ToLower().StartsWith("www.") ? p.Trim().Substring(4) : p.Trim()).Where(p => !string.IsNullOrEmpty(p)).ToList();

            foreach (string url in targetURLs)
            {
                string target = url.ToLower();
                string current = displayUrl.Trim().ToLower().StartsWith("www.") ? displayUrl.Trim().ToLower().Substring(4) : displayUrl.Trim().ToLower();

                if (target == current)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// 获取深度推广广告项
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private static AdInformation GetDeepLinkAdItem(List<AdInformation> result)
        {
            // Picks Left or Head ads with IsDeepLink == 1, lowest rank first. Equal ranks keep
            // their list order because OrderBy is stable. Returns null when there is none.
            var orderedItems = result.Where(item => new[] { PositionType.Left, PositionType.Head }.Contains(item.PostionType) && item.IsDeepLink == 1)
                .OrderBy(item => item.Rank);

            var items = orderedItems.ToList();

            if (items.Count == 0)
            {
                return null;
            }

            return items[0];
        }

        private static AdInformation GetBrandPromotionItem(List<AdInformation> result)
        {
            // The lowest-ranked brand promotion ad, or null when there is none.
            var orderedItems = result.Where(item => PositionType.BrandPromotion == item.PostionType)
                .OrderBy(item => item.Rank);

            var items = orderedItems.ToList();

            if (items.Count == 0)
            {
                return null;
            }

            return items[0];
        }


        /// <summary>
        /// 无展示逻辑
        /// </summary>
        /// <param name="word"></param>
        private static void NoShowHandle(AutoBid autoBid, AutoBidKeyword word)
        {
            // Marks the word as not shown and clears its competitor domains, keeping earlier
            // original values. It then either requeues the word or goes on to bid.
            word.BidData.PositionType = 0;
            word.BidData.CurrentPosition = PositionValue.NoShow;

            //展现的当前排名的位置排名都置为 0 , (更换成最新词库后的情况)
            word.BidData.DetailInfoCode = DetailInfo.NoImpression;
            word.BidData.DetailInfoMsg = "No Impression";

            word.PcCompetitorDomain = new string[] { string.Empty, string.Empty, };
            //初始排名为空则赋0值
            if (word.BidData.OriginalBeforeNextDomain == null)
            {
                word.BidData.OriginalBeforeNextDomain = new string[] { string.Empty, string.Empty, };
            }

            // Original values set in an earlier round are kept; only unset ones take the current
            // no-show values.
            word.BidData.OriginalPositionType = word.BidData.OriginalPositionType >= 0 ? word.BidData.OriginalPositionType : word.BidData.PositionType;
            word.BidData.OriginalPosition = word.BidData.OriginalPosition > 0 ? word.BidData.OriginalPosition : word.BidData.CurrentPosition;

            if (autoBid.Task.BidDevice == BidDevice.Mobile)//如果移动端
            {
                word.MoblieCurrentPosition = word.BidData.CurrentPosition;
                word.MoblieCurrentPositionType = word.BidData.PositionType;
                word.MoblieOriginalPositionType = word.MoblieOriginalPositionType >= 0 ? word.MoblieOriginalPositionType : word.BidData.PositionType;
                word.MoblieOriginalPosition = word.MoblieOriginalPosition >= 0 ? word.MoblieOriginalPosition : word.BidData.OriginalPosition;
            }
            else//如果pc
            {
                word.PcCurrentPositionType = word.BidData.PositionType;//当前排名
                word.PcCurrentPosition = word.BidData.CurrentPosition;



                word.PcOriginalPositionType = word.PcOriginalPositionType > 0 ? word.PcOriginalPositionType : word.BidData.PositionType;
                word.PcOriginalPosition = word.PcOriginalPosition > 0 ? word.PcOriginalPosition : word.BidData.OriginalPosition;
            }

            // While the counter is below the configured limit, the word is requeued with its run
            // time delayed by PriceEffectTime seconds. Example: with a limit of 2, counts 0 and 1
            // requeue, and the third no-show resets the counter and bids.
            if (word.BidData.ApiNoShowTryTimes < CommonConfigManager.InternalConfig.AutoBidApiNoShowTryTimes)
            {
                word.BidData.ApiNoShowTryTimes++;
                autoBid.PrintDebugLog(string.Format("【{0}】Api无展示 :重新进入队列", word.Keyword.Name));
                autoBid.PrintLog(string.Format("【{0}】进入队列 ", word.Keyword.Name));
                word.BidData.RunTime = DateTime.Now.AddSeconds(CommonConfigManager.CommonConfig.PriceEffectTime);
                autoBid.ReAutoBidIntoQueue(word);
                word.BidData.Running = false;
                return;
            }
            word.BidData.ApiNoShowTryTimes = 0;
            autoBid.PrintDebugLog(string.Format("【{0}】爬虫错误结束:解析返回item.AdPositionIte==null;无展示认为是很低的排名；直接去竞价", word.Keyword.Name));


            //无展示认为排名很低，
            //判别条件，被爬去0条则认为无不展示，将其排名情况至于很低。第一波直接调整到最高限价
            if (word.BidData.logs.Count < 1)
            {
                int maxPosition;
                word.BidData.NewBid = autoBid.CeilingPriceOfNotDesiredPosition(out maxPosition);

                word.BidData.MemoryDesiredPosition = maxPosition;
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
            autoBid.autoBidStrategy.ComputingBid(word);

        }

        /// <summary>
        /// 排名处理
        /// </summary>
        /// <param name="item"></param>
        private static void PositionHandle(AutoBid autoBid, AutoBidKeyword word, CrawlerResultBase item)
        {
            // Right-side ranks are shifted by 10, so right rank 3 becomes position 13. Original
            // type and position are kept once set.
            word.BidData.PositionType = (int)item.AdPositionItem.Value.PostionType;
            //如果是右侧 ,则位置为 data.AdPositionItem.Value.Rank+10
            word.BidData.CurrentPosition = item.AdPositionItem.Value.PostionType == PositionType.Right ? item.AdPositionItem.Value.Rank + 10 : item.AdPositionItem.Value.Rank;

            //为“0”的时候与“X”，“X”代表是上轮没有竞价，这是第一次竞价，则记录本轮的开始排名位置与排名类型
            word.BidData.OriginalPositionType = word.BidData.OriginalPositionType >= 0 ? word.BidData.OriginalPositionType : word.BidData.PositionType;

            //原始排名 ,如果初始值是0，那么为当前值 word.BidData.CurrentPosition
            word.BidData.OriginalPosition = word.BidData.OriginalPosition > 0 ? word.BidData.OriginalPosition : word.BidData.CurrentPosition;
            //更新明细
            word.BidData.DetailInfoCode = DetailInfo.Nomal;
            word.BidData.DetailInfoMsg = "";

            // The display URLs of the previous and next ads, or empty strings at either end.
            word.PcCompetitorDomain = new string[] { item.AdPositionItem.LastItem == null ? string.Empty : item.AdPositionItem.LastItem.DisplayUrl, item.AdPositionItem.NextItem == null ? string.Empty : item.AdPositionItem.NextItem.DisplayUrl, };

            // Group positions are rebuilt every round, with the same +10 shift for right-side ads.
            word.BidData.GroupPosition = new List<int>();
            if (item.GroupAdItems != null)
            {
                foreach (AdInformation info in item.GroupAdItems)
                {
                    word.BidData.GroupPosition.Add((info.PostionType == PositionType.Right) ? (info.Rank + 10) : info.Rank);
                }
            }

            // The first round's competitor domains are kept as the original ones.
            if (word.BidData.OriginalBeforeNextDomain == null)
            {
                word.BidData.OriginalBeforeNextDomain = word.PcCompetitorDomain;
            }

            if (autoBid.Task.BidDevice == BidDevice.Mobile)//如果移动端
            {
                // Mobile stores two counts (top and right), while PC stores three (left, top and
                // right).
                word.PcAdDistribution = new int[] { item.TopCount, item.RightCount };

                word.MoblieCurrentPosition = word.BidData.CurrentPosition;
                word.MoblieCurrentPositionType = word.BidData.PositionType;
                // Original mobile values set in an earlier round are kept.
                word.MoblieOriginalPositionType = word.MoblieOriginalPositionType > 0 ? word.MoblieOriginalPositionType : word.BidData.PositionType;
                word.MoblieOriginalPosition = word.MoblieOriginalPosition > 0 ? word.MoblieOriginalPosition : word.BidData.OriginalPosition;
            }
            else//如果pc
            {
                word.PcAdDistribution = new int[] { item.LeftCount, item.TopCount, item.RightCount };
                word.PcCurrentPositionType = word.BidData.PositionType;//当前排名
                word.PcCurrentPosition = word.BidData.CurrentPosition;

                word.PcOriginalPositionType = word.PcOriginalPositionType > 0 ? word.PcOriginalPositionType : word.BidData.PositionType;
                word.PcOriginalPosition = word.PcOriginalPosition > 0 ? word.PcOriginalPosition : word.BidData.OriginalPosition;
            }

            // Logs the position type as a left, top or right label, and falls back to the numeric
            // type otherwise.
            autoBid.PrintDebugLog(string.Format("【{0}】排名:{1}:{2}", word.Keyword.Name, word.BidData.PositionType == (int)PositionType.Left ? "左" : word.BidData.PositionType == (int)PositionType.Head ? "顶" : word.BidData.PositionType == (int)PositionType.Right ? "右" : word.BidData.PositionType.ToString(), word.BidData.CurrentPosition));
        }

        /// <summary>
        /// 关键词取消检测回滚
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        private static bool AgainInvalidSearchHandle(AutoBid autoBid, AutoBidKeyword word)
        {
            // Applies when the keyword is InvalidNotMatched on any device, MobileInvalidSearch on
            // a mobile task, or InvalidSearch on a PC task; && binds tighter than ||.
            if (word.Keyword.Status == WordStatus.InvalidNotMatched || (word.Keyword.Status == WordStatus.MobileInvalidSearch && autoBid.Task.BidDevice == Autobid.Common.TaskModel.BidDevice.Mobile || word.Keyword.Status == WordStatus.InvalidSearch && autoBid.Task.BidDevice == Autobid.Common.TaskModel.BidDevice.PC))
            {
                // Only words already bid at least once and placed between 1 and 90 are rolled back
                // and finished; others continue bidding.
                if (word.BidData.logs.Count >= 1 && word.BidData.CurrentPosition > 0 && word.BidData.CurrentPosition < 91)
                {
                    word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                    word.BidData.DetailInfoCode = DetailInfo.KeywordInvalidSearch;
                    word.BidData.DetailInfoMsg = "";
                    autoBid.BackOrginalPrice(word);//回滚价格
                    // If the bid after rollback equals MemoryMaxBid, the word is marked
                    // OverTheLimited instead of KeywordInvalidSearch.
                    if (word.BidData.BidPric == word.BidData.MemoryMaxBid)
                    {
                        word.BidData.Status = AutoBidKeywordStatus.Succeeded;
                        word.BidData.DetailInfoCode = DetailInfo.OverTheLimited;
                    }
                    autoBid.PrintDebugLog(string.Format("【{0}】再一次搜索无效，有排名:结束竞价", word.Keyword.Name));
                    autoBid.PrintDebugLog(string.Format("【{0}】价格回滚：{1}", word.Keyword.Name, word.BidData.NewBid));
                    word.BidData.logs.Add(autoBid.BuiledLog(word, (int)LogStatus.InvalidSearch));
                    autoBid.autoBidUpload.WatingWords.Add(word);
                    // True tells the caller the word is queued and needs no more work.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 一步最高价格
        /// </summary>
        /// <param name="word"></param>
        /// <param name="maxPric"></param>
        private static void OneStepHighestPrice(AutoBidKeyword word, float maxPric, AutoBid autoBid)
        {
            ////用于硬性遏制价格
            word.BidData.NewBid = maxPric;
            // The new bid and both max-bid fields are all set to the ceiling. The caller sets
            // MemoryDesiredPosition before calling.
            word.BidData.MemoryMaxBid = maxPric;
            word.BidData.MemoryOriginalMaxBid = word.BidData.MemoryMaxBid;
            autoBid.PrintDebugLog(string.Format("【{0}】一步最高取值{1}:{2}", word.Name, word.BidData.OriginalBid, word.BidData.MemoryOriginalMaxBid));

            // The word is logged with the one-step status and queued for upload instead of going
            // through the strategy.
            word.BidData.logs.Add(autoBid.BuiledLog(word, (int)LogStatus.OneStepHighestPrice));
            autoBid.autoBidUpload.WatingWords.Add(word);
        }

        /// <summary>
        /// Sort order of ad areas: Left 0, Head 1, Right 2. Its keys also filter matching, so any
        /// other position type, such as BrandPromotion, is never matched to the account's domains.
        /// </summary>
        private static readonly Dictionary<PositionType, int> DicSort = new Dictionary<PositionType, int>
        {
            {PositionType.Left,0},
            {PositionType.Head,1},
            {PositionType.Right,2},
        };
    }
}
