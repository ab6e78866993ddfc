/*
 * Declares storage for an account's auto-bid tasks: creating, listing, deleting and updating a
 * task, managing its keywords, recording keyword positions per device type, and saving and reading
 * bid summaries. Most methods take both a task id and an account id, but their order differs
 * between methods, so a caller must check each signature.
 */
using System.Collections.Generic;
using VALNOTRA.Autobid.Common.TaskModel;
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.Common;

namespace VALNOTRA.MaterialDataAccess
{
    public interface ITaskDal
    {
        AutoBidTask SaveTask(AutoBidTask autoBidTask);

        IEnumerable<AutoBidTask> GetAllTasks(long accountId);

        /// <summary>
        /// Takes the task id before the account id, while DeleteKeywords and UpdateKeywords take
        /// the account id first.
        /// </summary>
        void DelTask(int taskId, long accountId);
        /// <summary>
        /// Names the property by string and passes an untyped value, so the compiler cannot check
        /// either against the task's properties.
        /// </summary>
        void UpdateTaskBaseProperty(int taskId, string propertyName, object value);

        void UpdateTaskForbidKeywords(int taskId, string[] negativeKeywords, bool isForbidKeywordFilterEnabled, bool isShowForbidKeyword, bool isShowForbidKeywordRank);

        void UpdateTaskAutoBidSchedule(AutoBidTask task);

        void UpdateTaskAutoBigGroup(AutoBidTask task);

        void TaskAddKeyword(int taskId, long accountId, IEnumerable<AutoBidKeyword> keywords);

        void DeleteKeywords(long accountId, int taskId, IEnumerable<long> keywordIds);

        void UpdateKeywords(long accountId, int taskId, IEnumerable<AutoBidKeyword> keywords);

        void UpdateReplaceKeyword(long accountId, int taskId, long keywordId, string replaceKeyword);

        IEnumerable<AutoBidKeyword> GetTaskKeyword(int taskId, long accountId);

        /// <summary>
        /// Position updates are grouped by a single BidDevice for each call.
        /// </summary>
        void UpdateKeywordPositionInfo(long accountId, int taskId, IEnumerable<CurrentPositionInfo> positions, BidDevice deviceType);

        void SaveAutoBidSummary(long accountId, int taskId, IEnumerable<AutoBidSummary> autoBidSummaries);

        IEnumerable<AutoBidSummary> GetTaskAutoBidSummary(long accountId,int taskId);
    }
}
