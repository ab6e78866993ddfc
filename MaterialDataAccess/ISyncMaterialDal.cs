/*
 * Declares the write side of synchronizing an account's plans, units, keywords and monitor
 * folders, using the supplier entity types.
 */
using System.Collections.Generic;
using VALNOTRA.Ajax.Supplier;
using VALNOTRA.Ajax.Supplier.AjaxModel;

namespace VALNOTRA.MaterialDataAccess
{
    public interface ISyncMaterialDal
    {
        void DelPlan(long accountId, long plandId);
        void DelAllPlan(long accountId);
        void SavePlan(long accountId, IEnumerable<PlanEntity> list);
        /// <summary>
        /// Units are saved under one plan id, while keywords take only the account.
        /// </summary>
        void SaveUnit(long accountId, long planID, IEnumerable<UnitEntity> list);
        void SaveKeywords(long accountId, IEnumerable<KeywordEntity> list);

        void DelMonitorFolder(long accountId);
        void SaveMonitorFolder(long accountId, IEnumerable<MonitorFolderEntity> list);
    }
}
