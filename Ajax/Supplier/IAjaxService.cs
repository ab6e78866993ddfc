/*
 * Contract for calls to the remote ad service. It covers reading plans, material, monitor folders
 * and plan status, and uploading match types, price factors and bids. Every call takes the account
 * cookie. Several methods also pass results back through ref or out parameters, beside or instead
 * of the return value.
 */
using System.Collections.Generic;
using VALNOTRA.Ajax.Supplier.AjaxModel;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Common;

namespace VALNOTRA.Ajax.Supplier
{
    public interface IAjaxService
    {
        List<PlanEntity> GetAllPlans(long accountId, string cookie, PerformanceTimeRange timeRange);

        /// <summary>
        /// The three lists are passed by ref so an implementation can fill or replace the caller's
        /// plan, unit and keyword collections.
        /// </summary>
        void DownloadBaiduTuiguangMaterial(long accountId, string cookie, long campaignId, PerformanceTimeRange timeRange, ref List<PlanEntity> planList, ref List<UnitEntity> unitList, ref List<KeywordEntity> keywordList);

        List<MonitorFolderEntity> GetMonitorFolder(long accountId, string cookie);

        IDictionary<long, string> UploadMatchType(string cookies, IEnumerable<long> keywordIds, WordMatchType matchType);

        void UploadMPriceFactor(string cookie, long planId, float mPriceFactor);

        /// <summary>
        /// TaskBll treats the keys of errorList as the IDs of keywords whose price upload failed,
        /// and saves local prices only for the rest.
        /// </summary>
        IDictionary<long, int> UploadPrice(string cookie, IDictionary<long, float> keyworPriceDictionary, out IDictionary<long, string> errorList);

        /// <summary>
        /// Returns ID sets keyed by string, and can also fill the ref dictionaries of per-plan,
        /// per-unit and per-keyword float arrays and plan areas.
        /// </summary>
        IDictionary<string, IEnumerable<long>> SyncAutoBidInfo(string cookie, long[] planIds, long[] unitIds, long[] keywordIds,
            ref IDictionary<long, float[]> planInfo, ref IDictionary<long, float[]> unitInfo, ref IDictionary<long, float[]> keywordInfo, ref IDictionary<long, string[]> planArea);

        /// <summary>
        /// TaskBll casts each int value in the result to PlanStatus.
        /// </summary>
        IDictionary<long, int> GetPlanStatus(string cookie, IList<long> planIds);
    }
}
