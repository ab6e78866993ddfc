/*
 * Saves a batch of auto-bid log entries for one task of one account.
 */
using System.Collections.Generic;
using VALNOTRA.Autobid.Common.KeywordModel;

namespace VALNOTRA.MaterialDataAccess
{
    public interface ITaskLogDal
    {
        void SaveAutoBidLog(long accountId, int taskId, IEnumerable<AutoBidLog> autoBidLogs);
    }
}
