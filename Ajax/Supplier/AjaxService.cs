/*
 * Implements IAjaxService by creating supplier objects from a cookie on each call and reshaping
 * their results: plans for a time range, a campaign's plans, units and keywords, monitor folders,
 * match-type, bid and mobile price factor uploads, and status snapshots for autobid. Time ranges
 * become yyyy-MM-dd strings through ConvertTime before detail calls. Many remote calls go through
 * DoFunctionCall or DoFunctionCall2, which log each failure and make up to three attempts one
 * second apart. Long id lists are split into batches of 5000, and keyword downloads are split to
 * stay under 18000 keywords per request.
 */
using VALNOTRA.Ajax.Supplier.AjaxComm;
using VALNOTRA.Ajax.Supplier.AjaxModel;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace VALNOTRA.Ajax.Supplier
{
    internal class AjaxService : IAjaxService
    {
        /// <summary>
        /// Counts total attempts, not extra retries: 3 means at most three calls.
        /// </summary>
        private const int AjaxRetryTimes = 3;

        #region planservice

        /// <summary>
        /// Passes null ids to fetch every plan, with no retry wrapper.
        /// </summary>
        public List<PlanEntity> GetAllPlans(long accountId, string cookie, PerformanceTimeRange timeRange)
        {
            string startTime = "";
            string endTime = "";
            ConvertTime(ref startTime, ref endTime, timeRange);

            AjaxPlanSupplier ajaxPlanSupplier = new AjaxPlanSupplier(cookie);
            return ajaxPlanSupplier.GetPlanDetailInfo(startTime, endTime, null);
        }

        #endregion

        #region DownLoad

        /// <summary>
        /// planList is replaced, while unitList and keywordList are only appended to, so they must
        /// be non-null lists when called.
        /// </summary>
        public void DownloadBaiduTuiguangMaterial(long accountId, string cookie, long campaignId, PerformanceTimeRange timeRange, ref List<PlanEntity> planList, ref List<UnitEntity> unitList, ref List<KeywordEntity> keywordList)
        {
            try
            {
                AjaxAccountSupplier accountSupplier = new AjaxAccountSupplier(cookie);
                AjaxPlanSupplier planSupplier = new AjaxPlanSupplier(cookie);
                AjaxUnitSupplier unitSupplier = new AjaxUnitSupplier(cookie);
                AjaxKeywordSupplier keywordSupplier = new AjaxKeywordSupplier(cookie);

                string startTime = "";
                string endTime = "";
                ConvertTime(ref startTime, ref endTime, timeRange);

                planList = DoFunctionCall(() =>
                {
                    return planSupplier.GetPlanDetailInfo(startTime, endTime, new[] { campaignId });
                });

                // For each plan: read its child nodes from the account tree, fetch its units, then
                // fetch its keywords.
                foreach (var plan in planList)
                {
                    List<AccountTreeEntity> planTreeList = DoFunctionCall(() =>
                    {
                        return accountSupplier.GetAccountTree(AjaxComm.TreeNodeLevel.Plan, plan.PlanId);
                    });

                    unitList.AddRange(DoFunctionCall(() =>
                    {
                        return unitSupplier.GetUnitDetailInfo(startTime, endTime, new[] { plan.PlanId });
                    }));

                    // SubMtlCount is a string; int.Parse throws on a null or non-numeric count,
                    // and that exception leaves the method.
                    var keywordCnt = planTreeList.Sum(p => int.Parse(p.SubMtlCount));

                    Console.WriteLine(keywordCnt);

                    // Above 18000, keywords are requested by groups of child node ids instead of
                    // by plan id, keeping each group's summed count below 18000.
                    if (keywordCnt > 18000)
                    {
                        List<long> needDown = new List<long>();
                        int mtlCnt = 0;
                        for (int i = 0; i < planTreeList.Count; i++)
                        {
                            // Example with counts 10000, 7000, 5000: i=0 adds (10000), i=1 adds
                            // (17000), i=2 would reach 22000, so ids 0 and 1 are sent and i steps
                            // back; the next pass adds node 2 alone and the final check sends it.
                            // The needDown.Count guard means a single node at or over 18000 still
                            // goes out on its own.
                            if (needDown.Count > 0 && mtlCnt + int.Parse(planTreeList[i].SubMtlCount) >= 18000)
                            {
                                keywordList.AddRange(DoFunctionCall(() =>
                                {
                                    return keywordSupplier.GetKeywordDetailInfo(startTime, endTime, null, needDown.ToArray());
                                }));
                                mtlCnt = 0;
                                needDown.Clear();
                                // Steps back so the node that did not fit is examined again and
                                // starts the next group.
                                --i;
                            }
                            else
                            {
                                mtlCnt += int.Parse(planTreeList[i].SubMtlCount);
                                needDown.Add(planTreeList[i].Id);
                            }

                            // Sends whatever group is left once the last node has been added.
                            if (i + 1 == planTreeList.Count)
                            {
                                if (needDown.Count > 0)
                                {
                                    keywordList.AddRange(DoFunctionCall(() =>
                                    {
                                        return keywordSupplier.GetKeywordDetailInfo(startTime, endTime, null, needDown.ToArray());
                                    }));
                                    needDown.Clear();
                                }
                            }
                        }
                    }
                    else
                    {
                        // At or below 18000, one request per plan by plan id.
                        keywordList.AddRange(DoFunctionCall(() =>
                        {
                            return keywordSupplier.GetKeywordDetailInfo(startTime, endTime, new[] { plan.PlanId }, null);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Monitor Service

        /// <summary>
        /// No retry wrapper; the catch rethrows unchanged.
        /// </summary>
        public List<MonitorFolderEntity> GetMonitorFolder(long accountId, string cookie)
        {
            try
            {
                AjaxMonitorFolderSupplier ajaxMonitorSupplier = new AjaxMonitorFolderSupplier(cookie);
                return ajaxMonitorSupplier.GetMonitorFolder();
            }
            catch (Exception)
            {

                throw;
            }
        }
        #endregion

        #region Upload

        /// <summary>
        /// Only AjaxRequestException is turned into a message; other exceptions propagate to the
        /// caller.
        /// </summary>
        public IDictionary<long, string> UploadMatchType(string cookies, IEnumerable<long> keywordIds, VALNOTRA.Common.WordMatchType matchType)
        {
            IDictionary<long, string> errDict = new Dictionary<long, string>();
            try
            {
                var updateHelper = new AjaxKeywordSupplier(cookies);
                errDict = updateHelper.UploadKeywordMatchType(keywordIds, matchType);
            }
            catch (AjaxComm.AjaxRequestException ex)
            {
                // {0} is filled with a reason chosen from the error code: 9003 for an invalid
                // token, 9001, 9002 or 9004 for a network timeout, else the exception message.
                string userMessage = "上传关键词匹配类型失败：{0}";
                //token过期
                if ("9003" == ex.ErrorCode)
                {
                    userMessage = string.Format(userMessage, "Token无效");
                }
                //网络超时
                else if ("9001" == ex.ErrorCode || "9002" == ex.ErrorCode
                    || "9004" == ex.ErrorCode)
                {
                    userMessage = string.Format(userMessage, "网络超时，请重试。");
                }
                else
                {
                    userMessage = string.Format(userMessage, ex.Message);
                }
                // The failed call never assigned errDict, so the result holds only this -1 entry,
                // which stands for the whole batch.
                errDict.Add(-1, userMessage);
            }
            return errDict;
        }

        /// <summary>
        /// No retry and no catch; failures reach the caller.
        /// </summary>
        public void UploadMPriceFactor(string cookie, long planId, float mPriceFactor)
        {
            AjaxPlanSupplier planProvider = new AjaxPlanSupplier(cookie);
            planProvider.UploadMPriceFactor(planId, mPriceFactor);
        }

        /// <summary>
        /// On success returns the supplier's result and its errorList; on any exception returns
        /// null with every keyword id given an error entry.
        /// </summary>
        public IDictionary<long, int> UploadPrice(string cookie, IDictionary<long, float> keyworPriceDictionary, out IDictionary<long, string> errorList)
        {
            errorList = new Dictionary<long, string>();
            try
            {
                AjaxKeywordSupplier keywordSupplier = new AjaxKeywordSupplier(cookie);
                return keywordSupplier.UploadKeywordBid(keyworPriceDictionary, out errorList);
            }
            catch (Exception ex)
            {
                LogHandlerService.DefaultLogger.WriteLog(ex);
                // errorList is an out parameter passed straight through, so it holds whatever the
                // supplier assigned before failing, or the empty dictionary from above; only ids
                // without an entry get the generic message.
                foreach (var item in keyworPriceDictionary)
                {
                    if (!errorList.ContainsKey(item.Key))
                    {
                        errorList.Add(item.Key, "Ajax上传价格异常");
                    }
                }
            }
            return null;
        }
        #endregion

        #region Get Info

        /// <summary>
        /// Fills the four ref dictionaries by id and returns ids that were not found, under "plan",
        /// "unit" and "keyword". planIds must be non-null, while null or empty unitIds or
        /// keywordIds skip that part. Dictionary.Add throws if an id is already present, whether
        /// from the caller or repeated in a response.
        /// </summary>
        public IDictionary<string, IEnumerable<long>> SyncAutoBidInfo(string cookie, long[] planIds, long[] unitIds, long[] keywordIds,
            ref IDictionary<long, float[]> planInfo, ref IDictionary<long, float[]> unitInfo, ref IDictionary<long, float[]> keywordInfo, ref IDictionary<long, string[]> planArea)
        {
            IDictionary<string, IEnumerable<long>> notFindTypeIds = new Dictionary<string, IEnumerable<long>>();
            try
            {
                AjaxPlanSupplier planProvider = new AjaxPlanSupplier(cookie);
                // Uses DoFunctionCall2, which sleeps after every failure, including the last.
                List<PlanEntity> planList = DoFunctionCall2(() =>
                {
                    return planProvider.GetPlanBasicInfo(planIds.ToList());
                });
                foreach (var item in planList)
                {
                    // Plan layout: [Status, PauseStatus, DeviceType, MPriceFactor]; an empty or
                    // null MPriceFactor becomes 1.
                    planInfo.Add(item.PlanId, new float[] { item.Status, Convert.ToSingle(item.PauseStatus), item.DeviceType, string.IsNullOrEmpty(item.MPriceFactor) ? 1f : float.Parse(item.MPriceFactor) });
                    planArea.Add(item.PlanId, RegionCodeMapping.ConvertAjaxRegionCodeString(item.Region));
                }
                // Missing ids are looked for only when fewer plans came back than were asked for;
                // Except also drops duplicate requested ids.
                if (planIds.Count() > planList.Count)
                {
                    var notFindIds = planIds.Except(planList.Select(p => p.PlanId));
                    if (notFindIds != null && notFindIds.Any())
                    {
                        notFindTypeIds.Add("plan", notFindIds.ToList());
                    }
                }

                // Units are fetched in batches of 5000; layout is [Bid, Status, PauseStatus], with
                // the string Bid converted by Convert.ToSingle.
                if (unitIds != null && unitIds.Any())
                {
                    List<UnitEntity> unitList = GetUnitBaseInfo(cookie, unitIds.ToList());
                    foreach (var item in unitList)
                    {
                        unitInfo.Add(item.Id, new float[] { Convert.ToSingle(item.Bid), item.Status, Convert.ToSingle(item.PauseStatus) });
                    }
                    if (unitIds.Count() > unitList.Count)
                    {
                        var notFindIds = unitIds.Except(unitList.Select(p => p.Id));
                        if (notFindIds != null && notFindIds.Any())
                        {
                            notFindTypeIds.Add("unit", notFindIds.ToList());
                        }
                    }
                }

                if (keywordIds != null && keywordIds.Any())
                {
                    List<KeywordEntity> keywordList = GetKeywordBaseInfo(cookie, keywordIds.ToList());
                    // When no keyword comes back, this block is skipped and nothing is added under
                    // "keyword".
                    if (keywordList.Count > 0)
                    {
                        foreach (var item in keywordList)
                        {
                            // Keyword layout: [Bid, Status, PauseStatus, MatchType, PcQScore,
                            // ExactPhrase, MQScore], with missing quality scores written as 0.
                            keywordInfo.Add(item.KeywordId, new float[] { Convert.ToSingle(item.Bid), item.Status, Convert.ToSingle(item.PauseStatus),
                            item.MatchType, item.PcQScore.HasValue ? item.PcQScore.Value : 0, item.ExactPhrase, item.MQScore.HasValue ? item.MQScore.Value : 0});
                        }
                        if (keywordIds.Count() > keywordList.Count)
                        {
                            var notFindIds = keywordIds.Except(keywordList.Select(p => p.KeywordId));
                            if (notFindIds != null && notFindIds.Any())
                            {
                                notFindTypeIds.Add("keyword", notFindIds.ToList());
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return notFindTypeIds;
        }

        /// <summary>
        /// No retry wrapper; the catch rethrows.
        /// </summary>
        public IDictionary<long, int> GetPlanStatus(string cookie, IList<long> planIds)
        {
            try
            {
                AjaxPlanSupplier planProvider = new AjaxPlanSupplier(cookie);
                return planProvider.GetPlanStatus(planIds);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion



        #region private

        /// <summary>
        /// Splits unit ids into batches of at most 5000 and concatenates the results, skipping any
        /// null batch result.
        /// </summary>
        private List<UnitEntity> GetUnitBaseInfo(string cookie, List<long> unitIdList)
        {
            AjaxUnitSupplier ajaxUnitProvider = new AjaxUnitSupplier(cookie);
            List<UnitEntity> unitBaseInfo = new List<UnitEntity>();

            // j is the exclusive end of the batch and becomes the next start; for 12000 ids the
            // batches are [0,5000), [5000,10000) and [10000,12000), three calls.
            for (int i = 0, j = 0; i < unitIdList.Count; i = j)
            {
                j = Math.Min(i + 5000, unitIdList.Count);
                var unitIdBatch = unitIdList.GetRange(i, j - i);
                List<UnitEntity> tempList = DoFunctionCall(() =>
                {
                    return ajaxUnitProvider.GetUnitBasicInfo(unitIdBatch);
                });

                if (tempList != null)
                {
                    unitBaseInfo.AddRange(tempList);
                }
            }
            return unitBaseInfo;
        }

        /// <summary>
        /// Same 5000-id batching as GetUnitBaseInfo, applied to keyword ids.
        /// </summary>
        private List<KeywordEntity> GetKeywordBaseInfo(string cookie, List<long> keywrodIdList)
        {
            AjaxKeywordSupplier ajaxKeywordProvider = new AjaxKeywordSupplier(cookie);
            List<KeywordEntity> keywordBaseInfo = new List<KeywordEntity>();

            for (int i = 0, j = 0; i < keywrodIdList.Count; i = j)
            {
                j = Math.Min(i + 5000, keywrodIdList.Count);
                var keywordIdBatch = keywrodIdList.GetRange(i, j - i);

                List<KeywordEntity> tempList = DoFunctionCall(() =>
                {
                    return ajaxKeywordProvider.GetKeywordBasicInfo(keywordIdBatch);
                });

                if (tempList != null)
                {
                    keywordBaseInfo.AddRange(tempList);
                }
            }
            return keywordBaseInfo;
        }


        /// <summary>
        /// Builds the date window from local DateTime.Now; every range except All ends yesterday,
        /// and an unknown range is treated as PreDay.
        /// </summary>
        private void ConvertTime(ref string startTime, ref string endTime, PerformanceTimeRange timeRange)
        {
            DateTime now = DateTime.Now;
            switch (timeRange)
            {
                case PerformanceTimeRange.PreDay:
                    startTime = now.AddDays(-1).ToString("yyyy-MM-dd");
                    endTime = now.AddDays(-1).ToString("yyyy-MM-dd");
                    break;
                // If today is day 15 of a month, this gives day 8 to day 14, seven days.
                case PerformanceTimeRange.Last7Day:
                    startTime = now.AddDays(-7).ToString("yyyy-MM-dd");
                    endTime = now.AddDays(-1).ToString("yyyy-MM-dd");
                    break;
                // Starts on the same day of the previous month, as AddMonths sets it.
                case PerformanceTimeRange.LastMonth:
                    startTime = now.AddMonths(-1).ToString("yyyy-MM-dd");
                    endTime = now.AddDays(-1).ToString("yyyy-MM-dd");
                    break;
                // Empty strings are passed to the suppliers unchanged.
                case PerformanceTimeRange.All:
                    startTime = "";
                    endTime = "";
                    break;
                default:
                    startTime = now.AddDays(-1).ToString("yyyy-MM-dd");
                    endTime = now.AddDays(-1).ToString("yyyy-MM-dd");
                    break;
            }
        }

        /// <summary>
        /// 增加重试机制
        /// </summary>
        internal T DoFunctionCall<T>(Func<T> function)
        {
            // count is the number of failures so far. Trace: fail, sleep, fail, sleep, fail, then
            // the third failure is rethrown with no sleep after it.
            int count = 0;
            while (count < AjaxRetryTimes)
            {
                try
                {
                    return function();
                }
                catch (Exception ex)
                {
                    LogHandlerService.DefaultLogger.WriteLog(ex);
                    if (++count >= AjaxRetryTimes)
                    {
                        // A bare throw keeps the original stack trace.
                        throw;
                    }
                    Thread.Sleep(1000);
                }
            }
            return default(T);
        }



        /// <summary>
        /// Like DoFunctionCall, but the sleep comes before the limit check: three failures mean
        /// three one-second sleeps, and the last one comes just before the rethrow.
        /// </summary>
        internal T DoFunctionCall2<T>(Func<T> function)
        {
            int count = 0;
            // Leaves only by returning a result or by the rethrow once count reaches
            // AjaxRetryTimes.
            while (true)
            {
                try
                {
                    return function();
                }
                catch (Exception ex)
                {
                    LogHandlerService.DefaultLogger.WriteLog(ex);
                    if (count < AjaxRetryTimes)
                    {
                        count++;
                        System.Threading.Thread.Sleep(1000);
                    }
                    if (count >= AjaxRetryTimes)
                    {
                        throw;
                    }
                }
            }
        }
        #endregion



    }
}
