/*
 * Declares the read side for one account's material: plans, units, keywords and monitor folders,
 * plus keyword lookups by id, by plan and unit, or by search text, a per-id count map, and plan
 * deletion by id.
 */
using System.Collections.Generic;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Autobid.Common.VALNOTRAModelExtension;
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.Autobid.Common.TaskModel;
using VALNOTRA.Common;

namespace VALNOTRA.MaterialDataAccess
{
    public interface IMaterialDal
    {
        List<VALNOTRAPlanData> GetAllPlan(long accountId);
        List<VALNOTRAUnitData> GetAllUnit(long accountId);
        List<VALNOTRAWordData> GetAllKeyword(long accountId);
        /// <summary>
        /// This overload selects keywords by their own ids, while the next selects them by plan ids
        /// and unit ids.
        /// </summary>
        List<VALNOTRAWordData> GetKeywordByCondition(long accountId, List<long> keywordIds);
        List<VALNOTRAWordData> GetKeywordByCondition(long accountId, List<long> planIds, List<long> unitIds);
        List<VALNOTRAWordData> GetKeywordsForSearch(long accountId, IEnumerable<long> planIds, IEnumerable<string> searchKeywords);
        /// <summary>
        /// Unlike GetKeywordsForSearch, this takes the plan name, unit name and search text as
        /// single strings.
        /// </summary>
        List<VALNOTRAWordData> GetKeywordsForSearchByPUW(long accountId, IEnumerable<long> planIds, string planName, string unitName, string searchKeywords);
        List<VALNOTRAMonitorFolder> GetMonitorFolders(long accountId);
        /// <summary>
        /// Returns a map from a long id to an int count.
        /// </summary>
        Dictionary<long, int> GetUnitKeywordCount(long accountId);

        void DeletePlans(long accountId, long[] planIds);
    }
}
