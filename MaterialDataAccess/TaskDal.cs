/*
 * Stores auto-bid tasks and their per-keyword state in SQLite through SqlLiteHelper, turning
 * AutoBidTask, AutoBidKeyword, CurrentPositionInfo and AutoBidSummary objects into rows and back.
 * Task data lives in tblTask, tblTaskMapping and tblTaskConfig and is reached through helper
 * overloads that take no account or task id. tblKeyword and tblAutoBidSummary are always reached
 * through overloads that also take accountId and taskId. Writes that touch many rows collect
 * SqlPara items and hand them to ExecuteSqlTran in one call. Reads go through private mapper
 * methods that read every row into a list and close the reader. Failures are logged with
 * DbHelper.DbRecordLog; SaveTask then returns null, and every other method that catches rethrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.Autobid.Common.TaskModel;
using VALNOTRA.Common;
using VALNOTRA.MaterialDataAccess;

namespace VALNOTRA.MaterialDataAccess
{
    /// <summary>
    /// The class has no fields, so each call builds its own SQL and parameters, and one instance
    /// can serve any task or account. Collections such as forbidden keywords, group domains and
    /// competitor domains are stored as comma-joined strings and split back on ',' when read.
    /// </summary>
    internal class TaskDal : ITaskDal
    {
        /// <summary>
        /// 保存新增加的AutoBid任务
        /// </summary>
        /// <param name="autoBidTask">任务实例</param>
        /// <returns>保存后添加日了任务ID的正确实例</returns>
        public AutoBidTask SaveTask(AutoBidTask autoBidTask)
        {
            // The database supplies the new task id, so the tblTask insert must run first. Only
            // then can the mapping and config statements be given that id as a parameter.
            try
            {
                // Collects the mapping and config statements so both go to ExecuteSqlTran in a
                // single call.
                var strSql = new List<SqlPara>();
                // The null goes into the first column, and the second gets the current Unix time
                // in seconds from strftime('%s','now'). The trailing select last_insert_rowid()
                // returns the rowid SQLite gave the new row, as the scalar result of the same
                // command.
                string insertSql = "insert into tblTask values(null,strftime('%s','now'));select last_insert_rowid();";
                // The scalar is converted through its string form, so an id that does not fit in
                // an int makes int.Parse throw into the catch below. The id is written onto the
                // caller's own instance, which is also the object returned.
                autoBidTask.Id = int.Parse(SqlLiteHelper.ExecuteScalar(insertSql).ToString());
                // With replace into, a row that conflicts on a unique key is deleted and the new
                // one inserted. If the mapping table has such a key, saving the same TaskId again
                // replaces the old row instead of failing.
                string upmappingsql = "replace into tblTaskMapping(TaskId,AccountId) values(@TaskId,@AccountId);";
                strSql.Add(new SqlPara
                            {
                                Sql = upmappingsql,
                                Parameters = new[]
                                                             {
                                                                 new SQLiteParameter("@TaskId", DbType.Int64){Value = autoBidTask.Id},
                                                                 new SQLiteParameter("@AccountId", DbType.Int64){Value = autoBidTask.AccountId},
                                                             }
                            });

                var sbTaskConfig = new StringBuilder();
                // The column list and the values list must stay in the same order. Each @name is
                // bound by name from the array below, so the array may be in any order, as the
                // positions of @TaskName and @AreaChildId show.
                sbTaskConfig.Append("replace into tblTaskConfig(TaskId,TaskName,BidSpeed ,AreaId,AreaChildId,BidDevice,LeftDesiredPosition,LeftMaxBid,TopDesiredPosition,TopMaxBid,RightDesiredPosition,RightMaxBid,StrategyOverlimitedPrice,StrategyReachedPosition,IsReview,IsForbidKeywordFilterEnabled,IsShowForbidKeyword,IsShowForbidKeywordRank ,ForbidKeywords,IsAutoBidScheduleEnabled,IsStopAccountException ,IntervalTime,CycleTimes,ScheduleStartTime,ScheduleEndTime,TaskScheduleType,IsGroupAutoBidEnabled,GroupBidType,GroupDomain) values(@TaskId,@TaskName,@BidSpeed ,@AreaId,@AreaChildId,@BidDevice,@LeftDesiredPosition,@LeftMaxBid,@TopDesiredPosition,@TopMaxBid,@RightDesiredPosition,@RightMaxBid,@StrategyOverlimitedPrice,@StrategyReachedPosition,@IsReview,@IsForbidKeywordFilterEnabled,@IsShowForbidKeyword,@IsShowForbidKeywordRank,@ForbidKeywords,@IsAutoBidScheduleEnabled,@IsStopAccountException,@IntervalTime,@CycleTimes,@ScheduleStartTime,@ScheduleEndTime,@TaskScheduleType,@IsGroupAutoBidEnabled,@GroupBidType,@GroupDomain);");
                string upsql = sbTaskConfig.ToString();
                // Booleans go in as 1/0 integers, enums as their int values and list properties as
                // comma-joined strings, with null stored as an empty string. Schedule times go
                // through DbHelper.ConvertDateTimeToTimeStamp. Example: ForbidKeywords {"a","b"}
                // is stored as "a,b", and null ForbidKeywords is stored as "".
                strSql.Add(new SqlPara
                {
                    Sql = upsql,
                    Parameters = new[]
                                                             {
                                                                 new SQLiteParameter("@TaskId",DbType.Int32){Value = autoBidTask.Id},
                                                                 new SQLiteParameter("@BidSpeed",DbType.Int32){Value=(int)autoBidTask.BidSpeed},
                                                                 new SQLiteParameter("@AreaId",DbType.Int32){Value=autoBidTask.RegionParentApiId},
                                                                 new SQLiteParameter("@BidDevice",DbType.Int32){Value=(int)autoBidTask.BidDevice},
                                                                 new SQLiteParameter("@LeftDesiredPosition",DbType.Int32){Value = autoBidTask.LeftDesiredPosition},
                                                                 new SQLiteParameter("@LeftMaxBid",DbType.Decimal){Value = autoBidTask.LeftMaxBid},
                                                                 new SQLiteParameter("@TopDesiredPosition",DbType.Int32){Value = autoBidTask.TopDesiredPosition},
                                                                 new SQLiteParameter("@TopMaxBid",DbType.Decimal){Value = autoBidTask.TopMaxBid},
                                                                 new SQLiteParameter("@RightDesiredPosition",DbType.Int32){Value = autoBidTask.RightDesiredPosition},
                                                                 new SQLiteParameter("@RightMaxBid",DbType.Decimal){Value = autoBidTask.RightMaxBid},
                                                                 new SQLiteParameter("@StrategyOverlimitedPrice",DbType.Int32){Value = (int)autoBidTask.StrategyOverlimitedPrice},
                                                                 new SQLiteParameter("@StrategyReachedPosition",DbType.Int32){Value = (int)autoBidTask.StrategyReachedPosition},
                                                                 new SQLiteParameter("@IsReview",DbType.Int16){Value = autoBidTask.IsReview?1:0},
                                                                 new SQLiteParameter("@IsForbidKeywordFilterEnabled",DbType.Int16){Value = autoBidTask.IsForbidKeywordFilterEnabled?1:0},
                                                                 new SQLiteParameter("@IsShowForbidKeyword",DbType.Int16){Value=autoBidTask.IsShowForbidKeyword?1:0},
                                                                 new SQLiteParameter("@IsShowForbidKeywordRank",DbType.Int16){Value=autoBidTask.IsShowForbidKeywordRank?1:0},
                                                                 new SQLiteParameter("@ForbidKeywords",DbType.String){Value = string.Join(",", autoBidTask.ForbidKeywords??new string[]{})},
                                                                 new SQLiteParameter("@IsAutoBidScheduleEnabled",DbType.Int16){Value = autoBidTask.IsAutoBidScheduleEnabled?1:0},
                                                                 new SQLiteParameter("@IsStopAccountException",DbType.Int16){Value = autoBidTask.IsStopAccountException?1:0},
                                                                 new SQLiteParameter("@IntervalTime",DbType.Int32){Value = autoBidTask.IntervalMinuteTime},
                                                                 new SQLiteParameter("@CycleTimes",DbType.Int32){Value = autoBidTask.CycleTimes},
                                                                 new SQLiteParameter("@ScheduleStartTime",DbType.Int32){Value = DbHelper.ConvertDateTimeToTimeStamp(autoBidTask.ScheduleStartTime)},
                                                                 new SQLiteParameter("@ScheduleEndTime",DbType.Int32){Value=DbHelper.ConvertDateTimeToTimeStamp(autoBidTask.ScheduleEndTime)},
                                                                 new SQLiteParameter("@TaskName",DbType.String){Value=autoBidTask.Name},
                                                                 new SQLiteParameter("@TaskScheduleType",DbType.Int32){Value=(int)autoBidTask.TaskScheduleType},
                                                                 new SQLiteParameter("@IsGroupAutoBidEnabled",DbType.Int16){Value = autoBidTask.IsGroupAutoBidEnabled?1:0},
                                                                 new SQLiteParameter("@GroupBidType",DbType.Int32){Value = (int)autoBidTask.GroupBidType},
                                                                 new SQLiteParameter("@GroupDomain",DbType.String){Value = autoBidTask.GroupDomain==null?string.Empty:string.Join(",",autoBidTask.GroupDomain)},
                                                                 new SQLiteParameter("@AreaChildId",DbType.Int32){Value=autoBidTask.RegionChildAjaxId},
                                                             }
                });
                // Runs the mapping and config statements together. The tblTask row was written by
                // the separate ExecuteScalar call above and is not part of this batch.
                SqlLiteHelper.ExecuteSqlTran(strSql);
                // Returns the instance the caller passed in, now carrying the database-assigned
                // Id.
                return autoBidTask;
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into a null return instead of an exception, so
                // callers have to check the result for null. This includes a failed insert, a
                // failed id parse or a failed batch.
                DbHelper.DbRecordLog(ex);
                return null;
            }
        }
        /// <summary>
        /// 获取账户的所有任务
        /// </summary>
        /// <returns>任务列表IEnumeable集合</returns>
        public IEnumerable<AutoBidTask> GetAllTasks(long accountId)
        {
            // The inner join means a task appears only when it has both a mapping row for this
            // account and a config row. accountId is a long, so it is concatenated as a plain
            // number. Results are sorted by TaskName.
            string sql = "select tblTaskMapping.AccountId,tblTaskConfig.*  from tblTaskMapping inner join tblTaskConfig on tblTaskMapping.TaskId=tblTaskConfig.TaskId " +
                           "  where tblTaskMapping.AccountId=" + accountId + " order by TaskName;";
            SQLiteDataReader reader = SqlLiteHelper.ExecuteReader(sql);
            // The mapper reads every row into a list and closes the reader before returning. This
            // method has no catch, so a parse failure in the mapper reaches the caller unlogged.
            return GetAutoBidTaskFromReader(reader);
        }
        /// <summary>
        /// 删除任务
        /// </summary>
        /// <param name="taskId">任务ID</param>
        /// <param name="accountId">用户ID</param>
        public void DelTask(int taskId, long accountId)
        {
            // Removes the tblTask row by Id. The statements here do not touch tblTaskMapping,
            // tblTaskConfig or tblKeyword directly.
            string sql = "delete from tblTask where Id=" + taskId;
            SqlLiteHelper.ExecuteNonQuery(sql);
            // Runs only after the delete succeeds: if ExecuteNonQuery throws, DelTaskDbFile is not
            // reached. With no catch, the exception goes to the caller without being logged.
            DBUpgradeHelper.DelTaskDbFile(taskId);
        }
        /// <summary>
        /// 更新任务
        /// </summary>
        /// <param name="taskId">任务ID</param>
        /// <param name="propertyName">属性名称</param>
        /// <param name="value">属性值</param>
        public void UpdateTaskBaseProperty(int taskId, string propertyName, object value)
        {
            // Writes one named column of tblTaskConfig for one task. SaveTask never writes
            // IsMinPriceEnable, MinPrice, IsAssignPrecisionEnable or AssignedPrecision, so within
            // this class this is the only method that can set them.
            try
            {
                // A column name cannot be bound as a parameter, so it is spliced into the SQL
                // text. Only names made of ASCII letters, digits and underscores, and not starting
                // with a digit, get through; null counts as empty and fails. Example: "MinPrice"
                // passes, while "Min Price" or "1x" throw.
                if (!Regex.IsMatch(propertyName ?? string.Empty, "^[A-Za-z_][A-Za-z0-9_]*$"))
                {
                    // The ArgumentException is caught by the block below, logged, and rethrown to
                    // the caller.
                    throw new ArgumentException("Invalid property name.", "propertyName");
                }
                string sql = 
                    "update  tblTaskConfig set  " + propertyName + "=@Value where TaskId=@TaskId ";
                // No DbType is set on either parameter, so the provider infers it from the runtime
                // value. The caller's object is stored in the form the provider chooses for its
                // type.
                SQLiteParameter[] paras = new SQLiteParameter[]{
                    new SQLiteParameter("@Value"){Value = value},
                    new SQLiteParameter("@TaskId"){Value = taskId}
                };
                // If no row has this TaskId, the update changes nothing and raises no error.
                SqlLiteHelper.ExecuteNonQuery(sql, paras);
            }
            catch (Exception ex)
            {
                // throw; rethrows the exception that was caught, after it has been logged.
                DbHelper.DbRecordLog(ex);
                throw;
            }
        }
        /// <summary>
        /// 更新任务中的负关键词设置
        /// </summary>
        /// <param name="taskId">任务id</param>
        /// <param name="negativeKeywords">负关键词集合</param>
        /// <param name="isForbidKeywordFilterEnabled">是否允许负关键词过滤</param>
        /// <param name="isShowForbidKeyword">是否盒上显示关键词</param>
        /// <param name="isShowForbidKeywordRank">是否盒子显示关键词排名</param>
        public void UpdateTaskForbidKeywords(int taskId, string[] negativeKeywords, bool isForbidKeywordFilterEnabled, bool isShowForbidKeyword, bool isShowForbidKeywordRank)
        {
            // Writes the four forbidden-keyword columns in one statement and leaves every other
            // config column as it was.
            try
            {
                string sql = "update tblTaskConfig set IsForbidKeywordFilterEnabled=@IsForbidKeywordFilterEnabled, IsShowForbidKeyword=@IsShowForbidKeyword,IsShowForbidKeywordRank=@IsShowForbidKeywordRank,ForbidKeywords=@ForbidKeywords  where TaskId=@TaskId";
                // The flags go in as DbType.Boolean here, while SaveTask writes the same columns
                // as Int16 1/0 values. Null negativeKeywords is stored as an empty string, as in
                // SaveTask.
                var paras = new[]
                                     {
                                         new SQLiteParameter("@TaskId", DbType.Int32) {Value = taskId},
                                         new SQLiteParameter("@IsForbidKeywordFilterEnabled", DbType.Boolean) {Value = isForbidKeywordFilterEnabled},
                                         new SQLiteParameter("@IsShowForbidKeyword", DbType.Boolean) {Value = isShowForbidKeyword},
                                         new SQLiteParameter("@IsShowForbidKeywordRank", DbType.Boolean) {Value = isShowForbidKeywordRank},
                                         new SQLiteParameter("@ForbidKeywords", DbType.String) {Value = negativeKeywords == null ? "" : string.Join(",", negativeKeywords)},
                                     };
                // A TaskId with no config row updates nothing, without error.
                SqlLiteHelper.ExecuteNonQuery(sql, paras);
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                throw;
            }
        }
        /// <summary>
        /// 更新任务时间段设置
        /// </summary>
        /// <param name="task">任务</param>
        public void UpdateTaskAutoBidSchedule(AutoBidTask task)
        {
            // Writes only the schedule columns: schedule type, the enable flag, the
            // stop-on-account-exception flag, interval, cycle count and start/end times.
            try
            {
                string sql =
                    "update tblTaskConfig set TaskScheduleType=@TaskScheduleType,IsAutoBidScheduleEnabled=@IsAutoBidScheduleEnabled ,IsStopAccountException=@IsStopAccountException,IntervalTime=@IntervalTime,CycleTimes=@CycleTimes,ScheduleStartTime=@ScheduleStartTime,ScheduleEndTime=@ScheduleEndTime   where TaskId=@TaskId";

                // Times use the same DbHelper.ConvertDateTimeToTimeStamp conversion as SaveTask,
                // typed Int64 here instead of Int32. GetAutoBidTaskFromReader reverses it with
                // GetNoralTimeFromTimeStamp. IntervalTime is filled from IntervalMinuteTime.
                var paras = new[]
                                     {
                                         new SQLiteParameter("@TaskId",DbType.Int32){Value=task.Id},
                                         new SQLiteParameter("@IsAutoBidScheduleEnabled",DbType.Boolean){Value=task.IsAutoBidScheduleEnabled},
                                         new SQLiteParameter("@IsStopAccountException",DbType.Boolean){Value=task.IsStopAccountException},
                                         new SQLiteParameter("@IntervalTime",DbType.Int32){Value=task.IntervalMinuteTime},
                                         new SQLiteParameter("@CycleTimes",DbType.Int32){Value=task.CycleTimes},
                                         new SQLiteParameter("@ScheduleStartTime",DbType.Int64){Value = DbHelper.ConvertDateTimeToTimeStamp(task.ScheduleStartTime)},
                                         new SQLiteParameter("@ScheduleEndTime",DbType.Int64){Value = DbHelper.ConvertDateTimeToTimeStamp(task.ScheduleEndTime)},
                                         new SQLiteParameter("@TaskScheduleType",DbType.Int32){Value = (int)task.TaskScheduleType},
                                     };

                SqlLiteHelper.ExecuteNonQuery(sql, paras);
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                throw;
            }
        }
        /// <summary>
        /// 更新任务分组设置
        /// </summary>
        /// <param name="task">任务</param>
        public void UpdateTaskAutoBigGroup(AutoBidTask task)
        {
            // Writes only the three group-bid columns. As in SaveTask, GroupDomain is comma-joined
            // and null is stored as an empty string, e.g. {"x.com","y.com"} becomes "x.com,y.com".
            try
            {
                string sql =
                    "update tblTaskConfig set IsGroupAutoBidEnabled=@IsGroupAutoBidEnabled,GroupBidType=@GroupBidType ,GroupDomain=@GroupDomain   where TaskId=@TaskId";
                var paras = new[]
                                     {
                                         new SQLiteParameter("@TaskId",DbType.Int32){Value=task.Id},
                                         new SQLiteParameter("@IsGroupAutoBidEnabled",DbType.Boolean){Value=task.IsGroupAutoBidEnabled},
                                         new SQLiteParameter("@GroupBidType",DbType.Int32){Value=(int)task.GroupBidType},
                                         new SQLiteParameter("@GroupDomain",DbType.String){Value=task.GroupDomain ==null?string.Empty:string.Join(",",task.GroupDomain)},
                                     };
                SqlLiteHelper.ExecuteNonQuery(sql, paras);
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                throw;
            }
        }
        #region  --------关键词在任务中设置操作-------
        /// <summary>
        ///  为任务添加关键词
        /// </summary>
        /// <param name="taskId">任务ID主键</param>
        /// <param name="accountId">用户ID</param>
        /// <param name="keywords">添加的关键词集合</param>
        public void TaskAddKeyword(int taskId, long accountId, IEnumerable<AutoBidKeyword> keywords)
        {
            // Adds or overwrites one tblKeyword row per keyword for this task. All rows are sent
            // in a single ExecuteSqlTran call, so they go to the helper together.
            try
            {
                StringBuilder sbSql=new StringBuilder();
                // LastUpdateTime is in the column list but is filled by strftime('%s','now') in
                // the values, not by a parameter.
                sbSql.Append("replace into tblKeyword (TaskId,AccountId,KeywordId,ReplaceKeyword,CurrentBid,OriginalBid,PcPositionType,PcOriginalPositionType,PcCurrentPosition,");
                sbSql.Append("PcOriginalPosition,MobliePositionType,MoblieOriginalPositionType,MoblieOriginalPosition,MoblieCurrentPosition,PcCompetitorDomain,MobileCompetitorDomain,");
                sbSql.Append("HistoricalBest,Status,ErrorCode,ErrorMessage, LastUpdateTime) values(");
                sbSql.Append("@TaskId,@AccountId,@KeywordId,@ReplaceKeyword,@CurrentBid,@OriginalBid,@PcPositionType,@PcOriginalPositionType,@PcCurrentPosition,");
                sbSql.Append("@PcOriginalPosition,@MobliePositionType,@MoblieOriginalPositionType,@MoblieOriginalPosition,@MoblieCurrentPosition,@PcCompetitorDomain,@MobileCompetitorDomain,");
                sbSql.Append("@HistoricalBest,@Status,@ErrorCode,@ErrorMessage,strftime('%s','now'));");
                // The SQL text is built once and shared by every SqlPara; only the parameter
                // arrays differ from keyword to keyword.
                string upsql=sbSql.ToString();
                List<SqlPara> strSql = new List<SqlPara>();
                // An empty keywords sequence produces an empty list, which is still passed to
                // ExecuteSqlTran.
                foreach (AutoBidKeyword keyword in keywords)
                {
                    SqlPara sql= new SqlPara();
                    // keyword.Keyword must be set, because both KeywordId and CurrentBid are read
                    // from it. HistoricalBest, Status and ErrorCode start at 0 and ErrorMessage at
                    // "", so when replace into overwrites an existing row, that keyword's bid
                    // status is reset. Null competitor domain arrays are stored as "".
                    var paras = new []
                                     {
                                         new SQLiteParameter("@TaskId",DbType.Int32){Value=taskId},
                                         new SQLiteParameter("@AccountId",DbType.Int64){Value=accountId},
                                         new SQLiteParameter("@KeywordId",DbType.Int64){Value=keyword.Keyword.ID},
                                         new SQLiteParameter("@ReplaceKeyword",DbType.String){Value=keyword.ReplaceKeyword},
                                         new SQLiteParameter("@CurrentBid",DbType.Decimal){Value=keyword.Keyword.Price},
                                         new SQLiteParameter("@OriginalBid",DbType.Decimal){Value=keyword.PcOriginalPrice},
                                         new SQLiteParameter("@PcPositionType",DbType.Int32){Value=keyword.PcCurrentPositionType},
                                         new SQLiteParameter("@PcOriginalPositionType",DbType.Int32){Value=keyword.PcOriginalPositionType},
                                         new SQLiteParameter("@PcCurrentPosition",DbType.Int32){Value=keyword.PcCurrentPosition},
                                         new SQLiteParameter("@PcOriginalPosition",DbType.Int32){Value=keyword.PcOriginalPosition},
                                         new SQLiteParameter("@MobliePositionType",DbType.Int32){Value=keyword.MoblieCurrentPositionType},
                                         new SQLiteParameter("@MoblieOriginalPositionType",DbType.Int32){Value=keyword.MoblieOriginalPositionType},
                                         new SQLiteParameter("@MoblieOriginalPosition",DbType.Int32){Value=keyword.MoblieOriginalPosition},
                                         new SQLiteParameter("@MoblieCurrentPosition",DbType.Int32){Value=keyword.MoblieCurrentPosition},
                                         new SQLiteParameter("@PcCompetitorDomain",DbType.String){Value=string.Join(",",keyword.PcCompetitorDomain??new string[]{})},
                                         new SQLiteParameter("@MobileCompetitorDomain",DbType.String){Value=string.Join(",",keyword.MobileCompetitorDomain??new string[]{})},
                                         new SQLiteParameter("@HistoricalBest",DbType.Int32){Value = 0},
                                         new SQLiteParameter("@Status",DbType.Int32){Value = 0},
                                         new SQLiteParameter("@ErrorCode",DbType.Int32){Value=0},
                                         new SQLiteParameter("@ErrorMessage",DbType.String){Value=""}
                                     };
                    sql.Sql = upsql;
                    sql.Parameters = paras;
                    strSql.Add(sql);
                }
                // This overload, which takes accountId and taskId, is the one used for every
                // tblKeyword and tblAutoBidSummary access in this class.
                SqlLiteHelper.ExecuteSqlTran(strSql,accountId,taskId);
            }
            catch (Exception ex)
            {
                // The exception is logged, then thrown again to the caller.
                DbHelper.DbRecordLog(ex);
                throw ex;
            }
        }
        /// <summary>
        /// 从任务中删除关键词
        /// </summary>
        /// <param name="accountId">用户ID</param>
        /// <param name="taskId">任务ID</param>
        /// <param name="keywordIds">关键词Id集合</param>
        public void DeleteKeywords(long accountId, int taskId, IEnumerable<long> keywordIds)
        {
            // Deletes tblKeyword rows whose KeywordId is in the given set. The SQL filters on
            // KeywordId only; the account and task ids go to the helper overload.
            try
            {
                var sql = string.Empty;
                string strkeywordId = string.Empty;
                // Empty input leaves strkeywordId empty, and the check below then returns before
                // any SQL runs, so an empty IN () list is never sent. keywordIds is enumerated
                // here and again by Select, so a lazy sequence is evaluated twice.
                if (keywordIds.Any())
                {
                    string[] strIds=keywordIds.Select(p=>p.ToString()).ToArray();
                    // Example: ids 5, 7 and 9 become "5,7,9", giving delete from tblKeyword where
                    // KeywordId in (5,7,9);. The ids are longs, so the text holds only digits,
                    // commas and minus signs.
                    strkeywordId = string.Join(",", strIds);
                    
                }
                if (string.IsNullOrEmpty(strkeywordId))
                {
                    return;
                }
                sql = "delete from tblKeyword  where KeywordId  in (" + strkeywordId + ");";
                // All listed ids are removed by one statement.
                SqlLiteHelper.ExecuteNonQuery(sql, accountId, taskId);
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                throw;
            }
        }
        /// <summary>
        /// 批量更新关键词
        /// </summary>
        /// <param name="accountId">用户ID</param>
        /// <param name="taskId">任务ID</param>
        /// <param name="keywords">关键词集合</param>
        public void UpdateKeywords(long accountId, int taskId, IEnumerable<AutoBidKeyword> keywords)
        {
            // Updates existing tblKeyword rows by KeywordId, one statement per keyword, and sends
            // them together in one ExecuteSqlTran call. A keyword with no matching row updates
            // nothing and is not inserted.
            try
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.Append("update tblKeyword set ReplaceKeyword=@ReplaceKeyword,CurrentBid=@CurrentBid,OriginalBid=@OriginalBid,PcPositionType=@PcPositionType,PcOriginalPositionType=@PcOriginalPositionType,PcCurrentPosition=@PcCurrentPosition,");
                sbSql.Append("PcOriginalPosition=@PcOriginalPosition,MobliePositionType=@MobliePositionType,MoblieOriginalPositionType=@MoblieOriginalPositionType,MoblieOriginalPosition=@MoblieOriginalPosition,MoblieCurrentPosition=@MoblieCurrentPosition,PcCompetitorDomain=@PcCompetitorDomain,MobileCompetitorDomain=@MobileCompetitorDomain,");
                // Unlike TaskAddKeyword, this statement also writes PcAdDistribution and
                // MobiAdDistribution. It stamps LastUpdateTime with the current Unix time.
                sbSql.Append("HistoricalBest=@HistoricalBest,Status=@Status,ErrorCode=@ErrorCode,ErrorMessage=@ErrorMessage,PcAdDistribution=@PcAdDistribution,MobiAdDistribution=@MobiAdDistribution ,LastUpdateTime=strftime('%s','now') where KeywordId=@KeywordId ; ");

                string strSql = sbSql.ToString();
                var sbLstSql = new List<SqlPara>();
              
                foreach (AutoBidKeyword keyword in keywords)
                {
                    var sql = new SqlPara();
                    // keyword.Keyword and keyword.BidData must both be set. Status, ErrorCode and
                    // ErrorMessage come from BidData, with ErrorCode cast to int, and
                    // HistoricalBest is written as 0 on every update. Ad distributions are joined,
                    // e.g. {1,3,2} becomes "1,3,2"; null becomes "", which GetAdDistribution reads
                    // back as null.
                    var paras =  new []
                                     {
                                         new SQLiteParameter("@ReplaceKeyword",DbType.String){Value=keyword.ReplaceKeyword},
                                         new SQLiteParameter("@CurrentBid",DbType.Decimal){Value=keyword.Keyword.Price},
                                         new SQLiteParameter("@OriginalBid",DbType.Decimal){Value=keyword.PcOriginalPrice},
                                         new SQLiteParameter("@PcPositionType",DbType.Int32){Value=keyword.PcCurrentPositionType},
                                         new SQLiteParameter("@PcOriginalPositionType",DbType.Int32){Value=keyword.PcOriginalPositionType},
                                         new SQLiteParameter("@PcCurrentPosition",DbType.Int32){Value=keyword.PcCurrentPosition},
                                         new SQLiteParameter("@PcOriginalPosition",DbType.Int32){Value=keyword.PcOriginalPosition},
                                         new SQLiteParameter("@MobliePositionType",DbType.Int32){Value=keyword.MoblieCurrentPositionType},
                                         new SQLiteParameter("@MoblieOriginalPositionType",DbType.Int32){Value=keyword.MoblieOriginalPositionType},
                                         new SQLiteParameter("@MoblieOriginalPosition",DbType.Int32){Value=keyword.MoblieOriginalPosition},
                                         new SQLiteParameter("@MoblieCurrentPosition",DbType.Int32){Value=keyword.MoblieCurrentPosition},
                                         new SQLiteParameter("@PcCompetitorDomain",DbType.String){Value=string.Join(",",keyword.PcCompetitorDomain??new string[]{})},
                                         new SQLiteParameter("@MobileCompetitorDomain",DbType.String){Value=string.Join(",",keyword.MobileCompetitorDomain??new string[]{})},
                                         new SQLiteParameter("@HistoricalBest",DbType.Int32){Value=0},
                                         new SQLiteParameter("@Status",DbType.Int32){Value=keyword.BidData.Status},
                                         new SQLiteParameter("@ErrorCode",DbType.Int32){Value=(int)keyword.BidData.DetailInfoCode},
                                         new SQLiteParameter("@ErrorMessage",DbType.String){Value=keyword.BidData.DetailInfoMsg},
                                         new SQLiteParameter("@KeywordId",DbType.Int64){Value=keyword.KeywordId},
                                         new SQLiteParameter("@PcAdDistribution",DbType.String){Value = keyword.PcAdDistribution==null?"":string.Join(",",keyword.PcAdDistribution.Select(p=>p.ToString()).ToArray())},
                                         new SQLiteParameter("@MobiAdDistribution",DbType.String){Value = keyword.MobiAdDistribution==null?"":string.Join(",",keyword.MobiAdDistribution.Select(p=>p.ToString()).ToArray())},
                                     };
                    sql.Sql = strSql;
                    sql.Parameters = paras;
                    sbLstSql.Add(sql);
                }
                // All updates for the batch go to the helper in one call, together with the
                // account and task ids.
                SqlLiteHelper.ExecuteSqlTran(sbLstSql,accountId,taskId);
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                throw;
            }
        }
        /// <summary>
        /// 变量替换关键词替换
        /// </summary>
        /// <param name="accountId">账户ID</param>
        /// <param name="taskId">任务ID</param>
        /// <param name="keywordId">关键词ID</param>
        /// <param name="replaceKeyword">替换关键词</param>
        public void UpdateReplaceKeyword(long accountId, int taskId, long keywordId, string replaceKeyword)
        {
            // Changes only the ReplaceKeyword column of the matching row. When that value is
            // non-empty, GetTaskKeyword uses it instead of the keyword name to compute
            // IsHealthWord.
            try
            {
                string sql =
                    "update tblKeyword set ReplaceKeyword=@ReplaceKeyword where KeywordId =@KeywordId; ";
                // Neither parameter has a DbType, so the provider infers one from the string and
                // long values.
                var paras = new[]
                                     {
                                         new SQLiteParameter("@ReplaceKeyword"){Value=replaceKeyword},
                                         new SQLiteParameter("@KeywordId"){Value=keywordId},
                                     };
                SqlLiteHelper.ExecuteNonQuery(sql,accountId,taskId, paras);
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                throw;
            }
        }
        /// <summary>
        /// 获取任务中的关键词集合
        /// </summary>
        /// <param name="taskId">任务ID主键</param>
        /// <param name="accountId">用户ID</param>
        /// <returns>关键词集合</returns>
        public IEnumerable<AutoBidKeyword> GetTaskKeyword(int taskId, long accountId)
        {
            // The result holds only keywords that have both a tblKeyword row for this task and a
            // word returned by the material lookup. A row whose KeywordId the lookup does not
            // return is left out.
            var list = new List<AutoBidKeyword>();
            try
            {
                // taskId is an int, so it is concatenated as a plain number.
                string sql = "select * from  tblKeyword where TaskId=" + taskId + ";";
                SQLiteDataReader reader = SqlLiteHelper.ExecuteReader(sql, accountId, taskId);
                // ToList makes the mapper read every row and close the reader before the
                // dictionary and lookup run.
                var autoBidKeywords = GetAutoBidKeywordFromReader(reader).ToList();
                // ToDictionary throws ArgumentException if two rows share a KeywordId. The catch
                // below logs that exception and rethrows it.
                var dicKeyword = autoBidKeywords.ToDictionary(p => p.KeywordId);
                // With no rows, the material lookup is skipped and an empty list is returned.
                if (dicKeyword.Any())
                {
                    // Fetches the material words for all stored ids in one call instead of one
                    // call per keyword.
                    List<VALNOTRAWordData> keywords = DataAccessFactory.GetIMaterialDal()
                                                                  .GetKeywordByCondition(accountId,
                                                                                         dicKeyword.Keys.ToList());
                    // The returned list follows the order of the material words, not the order of
                    // the tblKeyword rows.
                    foreach (VALNOTRAWordData word in keywords)
                    {
                        AutoBidKeyword autoBidKeyword;
                        // Ids the lookup returns that are not in the dictionary are ignored.
                        if (dicKeyword.TryGetValue(word.ID, out autoBidKeyword))
                        {
                            // Keyword is assigned before IsHealthWord is computed on the next
                            // line.
                            autoBidKeyword.Keyword = word;
                            // The health check uses ReplaceKeyword when it is non-empty, and Name
                            // otherwise. Example: with ReplaceKeyword "" the Name is checked; with
                            // ReplaceKeyword "abc", "abc" is checked.
                            autoBidKeyword.IsHealthWord =
                                CommonCenter.IsHealthWord(string.IsNullOrEmpty(autoBidKeyword.ReplaceKeyword)
                                                              ? autoBidKeyword.Name
                                                              : autoBidKeyword.ReplaceKeyword);
                            list.Add(autoBidKeyword);
                        }
                    }
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                throw;
            }
            // On failure nothing is returned, because the catch rethrows.
            return list;
        }
        /// <summary>
        /// 批量更新关键词排名信息
        /// </summary>
        /// <param name="accountId">用户ID</param>
        /// <param name="taskId">任务ID</param>
        /// <param name="positions">关键词排名信息集合</param>
        /// <param name="deviceType">出价设备类型，PC端或移动端</param>
        public void UpdateKeywordPositionInfo(long accountId, int taskId, IEnumerable<CurrentPositionInfo> positions, BidDevice deviceType)
        {
            // Writes one update per position and sends them together in one ExecuteSqlTran call.
            // deviceType decides which set of columns is written.
            try
            {
                var sbSql = new List<SqlPara>();
                // Besides the position columns, the PC statement also sets OriginalBid, from
                // PcOriginalPrice, and Status. The mobile statement leaves both of these alone.
                string strPcSql =
                    "update tblKeyword set PcPositionType=@PcPositionType ,PcCurrentPosition=@PcCurrentPosition ,PcCompetitorDomain=@PcCompetitorDomain ,PcAdDistribution=@PcAdDistribution ,OriginalBid=@OriginalBid ,Status=@Status,PcCompetitorDomain=@PcCompetitorDomain,PcAdDistribution=@PcAdDistribution where KeywordId=@KeywordId ;     ";
                string strMobileSql =
                    "update tblKeyword set MobliePositionType =@MobliePositionType  ,MoblieCurrentPosition =@MoblieCurrentPosition  ,MobileCompetitorDomain =@MobileCompetitorDomain  ,MobiAdDistribution =@MobiAdDistribution  where KeywordId=@KeywordId ;     ";
                // Only BidDevice.PC takes this branch; any other value is handled as mobile.
                if (deviceType == BidDevice.PC)
                {
                    foreach (CurrentPositionInfo position in positions)
                    {
                        var sql = new SqlPara();
                        // Null CompetitorDomain is stored as "" and null AdDistribution as an
                        // empty string. Example: AdDistribution {2,1} becomes "2,1".
                        var paras=new []
                                      {
                                          new SQLiteParameter("@PcPositionType",DbType.Int32){Value=position.PositionType},
                                          new SQLiteParameter("@PcCurrentPosition",DbType.Int32){Value=position.CurrentPosition},
                                          new SQLiteParameter("@PcCompetitorDomain",DbType.String){Value=string.Join(",",position.CompetitorDomain??new string[]{})},
                                          new SQLiteParameter("@PcAdDistribution",DbType.String){Value=
                                              (position.AdDistribution!=null?string.Join(",",position.AdDistribution.Select(p=>p.ToString()).ToArray()):string.Empty)},
                                          new SQLiteParameter("@KeywordId",DbType.Int64){Value=position.KeywordId},
                                          new SQLiteParameter("@OriginalBid",DbType.Decimal){Value=position.PcOriginalPrice},
                                          new SQLiteParameter("@Status",DbType.Int32){Value=position.Status.GetHashCode()},
                                           new SQLiteParameter("@PcCompetitorDomain",DbType.String){Value=string.Join(",",position.PcCompetitorDomain??new string[]{})},
                                          new SQLiteParameter("@PcAdDistribution",DbType.String){Value=position.PcAdDistribution==null?"":string.Join(",",position.PcAdDistribution.Select(p=>p.ToString()).ToArray())} 
                                      };
                        sql.Sql = strPcSql;
                        sql.Parameters = paras;
                        sbSql.Add(sql);
                    }
                }
                else
                {
                    foreach (CurrentPositionInfo position in positions)
                    {
                        var sql = new SqlPara();
                        // The mobile update writes position type, current position, competitor
                        // domains and ad distribution, keyed by KeywordId, with the same null
                        // handling as the PC branch.
                        var paras = new[]
                                      {
                                          new SQLiteParameter("@MobliePositionType",DbType.Int32){Value=position.PositionType},
                                          new SQLiteParameter("@MoblieCurrentPosition",DbType.Int32){Value=position.CurrentPosition},
                                          new SQLiteParameter("@MobileCompetitorDomain",DbType.String){Value=string.Join(",",position.CompetitorDomain??new string[]{})},
                                          new SQLiteParameter("@MobiAdDistribution",DbType.String){Value=position.AdDistribution!=null?string.Join(",",position.AdDistribution.Select(p=>p.ToString()).ToArray()):string.Empty},
                                          new SQLiteParameter("@KeywordId",DbType.Int64){Value=position.KeywordId}
                                      };
                        sql.Sql = strMobileSql;
                        sql.Parameters = paras;
                        sbSql.Add(sql);
                    }
                }
                // An empty positions sequence passes an empty list to the helper.
                SqlLiteHelper.ExecuteSqlTran(sbSql,accountId,taskId);
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                throw;
            }
        }
        #endregion
        #region  -------出价结果-------
        /// <summary>
        /// 保存关键词出价结果
        /// </summary>
        /// <param name="accountId">用户ID</param>
        /// <param name="taskId">任务ID</param>
        /// <param name="autoBidSummaries">关键词出价结果集合</param>
        public void SaveAutoBidSummary(long accountId, int taskId, IEnumerable<AutoBidSummary> autoBidSummaries)
        {
            // Inserts one tblAutoBidSummary row per summary, each with the given taskId and an
            // AddTime of the current Unix time, in one ExecuteSqlTran call.
            try
            {
                var strSql = new StringBuilder();
                strSql.Append("insert into tblAutoBidSummary(TaskId,StartTime,EndTime,WordTotalCount,UpTotalPrice,DownTotalPrice,ChangedTotalPrice,OriginalTotalPrice,UpPositionCount,DownPositionCount,SamePositionCount,UpPriceCount,DownPriceCount,SamePriceCount,CurrentTotalPrice,AddTime)");
                strSql.Append(" values(@TaskId,@StartTime,@EndTime,@WordTotalCount,@UpTotalPrice,@DownTotalPrice,@ChangedTotalPrice,@OriginalTotalPrice,@UpPositionCount,@DownPositionCount,@SamePositionCount,@UpPriceCount,@DownPriceCount,@SamePriceCount,@CurrentTotalPrice,strftime('%s','now'));");
                string upsql = strSql.ToString();
                var lstsql=new List<SqlPara>();
                foreach (AutoBidSummary autoBidSummary in autoBidSummaries)
                {
                    var sql=new SqlPara();
                    // Start and end times go through ConvertDateTimeToTimeStamp, and
                    // GetTaskAutoBidSummaryFromReader turns them back with
                    // GetNoralTimeFromTimeStamp. Prices go in as Decimal and are read back with
                    // float.Parse.
                    var paras = new []
                                     {
                                         new SQLiteParameter("@TaskId",DbType.Int32){Value = taskId},
                                         new SQLiteParameter("@StartTime",DbType.Int32){Value=DbHelper.ConvertDateTimeToTimeStamp(autoBidSummary.StartTime)},
                                         new SQLiteParameter("@EndTime",DbType.Int32){Value=DbHelper.ConvertDateTimeToTimeStamp(autoBidSummary.EndTime)},
                                         new SQLiteParameter("@WordTotalCount",DbType.Int32){Value=autoBidSummary.WordTotalCount},
                                         new SQLiteParameter("@UpTotalPrice",DbType.Decimal){Value=autoBidSummary.UpTotalPrice},
                                         new SQLiteParameter("@DownTotalPrice",DbType.Decimal){Value=autoBidSummary.DownTotalPrice},
                                         new SQLiteParameter("@ChangedTotalPrice",DbType.Decimal){Value=autoBidSummary.ChangedTotalPrice},
                                         new SQLiteParameter("@OriginalTotalPrice",DbType.Decimal){Value=autoBidSummary.OriginalTotalPrice},
                                         new SQLiteParameter("@UpPositionCount",DbType.Int32){Value=autoBidSummary.UpPositionCount},
                                         new SQLiteParameter("@DownPositionCount",DbType.Int32){Value=autoBidSummary.DownPositionCount},
                                         new SQLiteParameter("@SamePositionCount",DbType.Int32){Value=autoBidSummary.SamePositionCount},
                                         new SQLiteParameter("@UpPriceCount",DbType.Int32){Value=autoBidSummary.UpPriceCount},
                                         new SQLiteParameter("@DownPriceCount",DbType.Int32){Value=autoBidSummary.DownPriceCount},
                                         new SQLiteParameter("@SamePriceCount",DbType.Int32){Value=autoBidSummary.SamePriceCount},
                                         new SQLiteParameter("@CurrentTotalPrice",DbType.Decimal){Value=autoBidSummary.CurrentTotalPrice}
                                     };
                    sql.Sql = upsql;
                    sql.Parameters = paras;
                    lstsql.Add(sql);
                }
                // An empty summaries sequence passes an empty list.
                SqlLiteHelper.ExecuteSqlTran(lstsql,accountId,taskId);
            }
            catch (Exception ex)
            {
                // The exception is logged, then thrown again to the caller.
                DbHelper.DbRecordLog(ex);
                throw ex;
            }
        }
        /// <summary>
        /// 获取关键字出价后的集合
        /// </summary>
        /// <param name="accountId">用户ID</param>
        /// <param name="taskId">任务ID</param>
        /// <returns>关键词报告集合</returns>
        public IEnumerable<AutoBidSummary> GetTaskAutoBidSummary(long accountId, int taskId)
        {
            // Returns every tblAutoBidSummary row the accountId/taskId reader overload yields; the
            // SQL has no TaskId filter of its own. The rows are read into a list and the reader is
            // closed before returning.
            try
            {
                string sql = "select * from tblAutoBidSummary";
                SQLiteDataReader reader = SqlLiteHelper.ExecuteReader(sql,accountId,taskId);
                return GetTaskAutoBidSummaryFromReader(reader);
            }
            catch (Exception ex)
            {
                // The exception is logged, then thrown again to the caller.
                DbHelper.DbRecordLog(ex);
                throw ex;
            }
        }

        #endregion
        #region --------为实例赋值----------
        /// <summary>
        /// 从 reader 中获取信息
        /// </summary>
        private IEnumerable<AutoBidTask> GetAutoBidTaskFromReader(SQLiteDataReader reader)
        {
            // Expects each row to carry an AccountId column plus every tblTaskConfig column, as
            // the join in GetAllTasks produces. Most values are parsed from their string form, so
            // a NULL in a column read with int.Parse, float.Parse or bool.Parse throws.
            var list = new List<AutoBidTask>();
            while (reader.Read())
            {
                var autoBidTask = new AutoBidTask();
                autoBidTask.AccountId = long.Parse(reader["AccountId"].ToString());
                autoBidTask.Id = int.Parse(reader["TaskId"].ToString());
                autoBidTask.Name = reader["TaskName"].ToString();
                autoBidTask.BidSpeed = (BidSpeed)int.Parse(reader["BidSpeed"].ToString());
                autoBidTask.RegionParentApiId = int.Parse(reader["AreaId"].ToString());
                // AreaChildId is the one integer column that accepts NULL or empty text, which
                // maps to 0 instead of throwing.
                autoBidTask.RegionChildAjaxId = !string.IsNullOrEmpty(reader["AreaChildId"].ToString())
                                                    ? int.Parse(reader["AreaChildId"].ToString())
                                                    : 0;
                autoBidTask.BidDevice = (BidDevice)int.Parse(reader["BidDevice"].ToString());
                autoBidTask.LeftDesiredPosition = int.Parse(reader["LeftDesiredPosition"].ToString());
                autoBidTask.LeftMaxBid = float.Parse(reader["LeftMaxBid"].ToString());
                autoBidTask.TopDesiredPosition = int.Parse(reader["TopDesiredPosition"].ToString());
                autoBidTask.TopMaxBid = float.Parse(reader["TopMaxBid"].ToString());
                autoBidTask.RightDesiredPosition = int.Parse(reader["RightDesiredPosition"].ToString());
                autoBidTask.RightMaxBid = float.Parse(reader["RightMaxBid"].ToString());
                autoBidTask.StrategyOverlimitedPrice =
                    (StrategyOverlimitedPrice)int.Parse(reader["StrategyOverlimitedPrice"].ToString());
                autoBidTask.StrategyReachedPosition =
                    (StrategyReachedPosition)int.Parse(reader["StrategyReachedPosition"].ToString());
                // bool.Parse accepts only the text True or False, in any case and with surrounding
                // whitespace. These flag columns must therefore come back from the reader in a
                // form whose string is one of those two words.
                autoBidTask.IsReview = bool.Parse(reader["IsReview"].ToString());
                autoBidTask.IsForbidKeywordFilterEnabled =
                    bool.Parse(reader["IsForbidKeywordFilterEnabled"].ToString());
                autoBidTask.IsShowForbidKeyword = bool.Parse(reader["IsShowForbidKeyword"].ToString());
                autoBidTask.IsShowForbidKeywordRank = bool.Parse(reader["IsShowForbidKeywordRank"].ToString());
                // Splitting an empty string gives a one-element array holding "", so a task saved
                // with no forbidden keywords reads back as {""}, not an empty array. "a,b" reads
                // back as {"a","b"}.
                autoBidTask.ForbidKeywords = reader["ForbidKeywords"].ToString().Split(new[] { ',' });
                autoBidTask.IsAutoBidScheduleEnabled = bool.Parse(reader["IsAutoBidScheduleEnabled"].ToString());
                autoBidTask.IsStopAccountException = bool.Parse(reader["IsStopAccountException"].ToString());
                autoBidTask.IntervalMinuteTime = int.Parse(reader["IntervalTime"].ToString());
                autoBidTask.CycleTimes = int.Parse(reader["CycleTimes"].ToString());
                // Reverses the ConvertDateTimeToTimeStamp conversion used by SaveTask and
                // UpdateTaskAutoBidSchedule.
                autoBidTask.ScheduleStartTime = DbHelper.GetNoralTimeFromTimeStamp(reader["ScheduleStartTime"].ToString());
                autoBidTask.ScheduleEndTime = DbHelper.GetNoralTimeFromTimeStamp(reader["ScheduleEndTime"].ToString());
                // SaveTask does not write these min-price and precision columns; within this class
                // only UpdateTaskBaseProperty can change them.
                autoBidTask.IsMinPriceEnable = bool.Parse(reader["IsMinPriceEnable"].ToString());
                // Numeric columns like this go through DbHelper.ConvertOrDefault with the target
                // type passed in, instead of parsing their string form.
                autoBidTask.MinPrice = (float)DbHelper.ConvertOrDefault(reader["MinPrice"], typeof(float));
                autoBidTask.IsAssignPrecisionEnable = bool.Parse(reader["IsAssignPrecisionEnable"].ToString());
                autoBidTask.AssignedPrecision = (float)DbHelper.ConvertOrDefault(reader["AssignedPrecision"], typeof(float));
                autoBidTask.TaskScheduleType = (TaskScheduleType)(int)DbHelper.ConvertOrDefault(reader["TaskScheduleType"], typeof(int));
                autoBidTask.IsGroupAutoBidEnabled = bool.Parse(reader["IsGroupAutoBidEnabled"].ToString());
                autoBidTask.GroupBidType = (GroupBidType)(int)DbHelper.ConvertOrDefault(reader["GroupBidType"], typeof(int));
                // Splits like ForbidKeywords: an empty GroupDomain becomes {""}.
                autoBidTask.GroupDomain = reader["GroupDomain"].ToString().Split(new[] { ',' });
                list.Add(autoBidTask);
            }
            // The reader is closed only after all rows have been read, so the returned list no
            // longer depends on it.
            reader.Close();
            return list;
        }
        /// <summary>
        /// 将读取的数据转换为 IEnumerable&lt;AutoBidKeyword&gt; 集合
        /// </summary>
        /// <param name="reader">数据Reader</param>
        /// <returns> 关键词集合 </returns>
        private IEnumerable<AutoBidKeyword> GetAutoBidKeywordFromReader(SQLiteDataReader reader)
        {
            // Maps tblKeyword rows. Keyword and IsHealthWord are not set here; GetTaskKeyword
            // fills them in afterwards.
            var list = new List<AutoBidKeyword>();
            while (reader.Read())
            {
                var autoBidKeyword = new AutoBidKeyword();
                autoBidKeyword.TaskId = int.Parse(reader["TaskId"].ToString());
                autoBidKeyword.KeywordId = long.Parse(reader["KeywordId"].ToString());
                autoBidKeyword.ReplaceKeyword = reader["ReplaceKeyword"].ToString();
                // CurrentBid is not read. GetTaskKeyword attaches the material word, and that
                // word's Price is what the write methods store as CurrentBid.
                autoBidKeyword.PcOriginalPrice = float.Parse(reader["OriginalBid"].ToString());

                autoBidKeyword.PcCurrentPositionType = int.Parse(reader["PcPositionType"].ToString());
                autoBidKeyword.PcOriginalPositionType = int.Parse(reader["PcOriginalPositionType"].ToString());
                autoBidKeyword.PcCurrentPosition = int.Parse(reader["PcCurrentPosition"].ToString());
                autoBidKeyword.PcOriginalPosition = int.Parse(reader["PcOriginalPosition"].ToString());

                autoBidKeyword.MoblieCurrentPositionType = int.Parse(reader["MobliePositionType"].ToString());
                autoBidKeyword.MoblieOriginalPositionType = int.Parse(reader["MoblieOriginalPositionType"].ToString());
                autoBidKeyword.MoblieOriginalPosition = int.Parse(reader["MoblieOriginalPosition"].ToString());
                autoBidKeyword.MoblieCurrentPosition = int.Parse(reader["MoblieCurrentPosition"].ToString());
                // Empty domain text becomes {""}, not an empty array.
                autoBidKeyword.PcCompetitorDomain = reader["PcCompetitorDomain"].ToString().Split(new[] { ',' });
                autoBidKeyword.MobileCompetitorDomain = reader["MobileCompetitorDomain"].ToString().Split(new[] { ',' });
                // Unlike the domain columns, an empty distribution becomes null through
                // GetAdDistribution.
                autoBidKeyword.PcAdDistribution = GetAdDistribution(reader["PcAdDistribution"].ToString());
                autoBidKeyword.MobiAdDistribution = GetAdDistribution(reader["MobiAdDistribution"].ToString());
                list.Add(autoBidKeyword);
            }
            // Closed after the last row; GetTaskKeyword relies on the list, not the reader.
            reader.Close();
            return list;
        }
        /// <summary>
        /// 读取出价后的出价结果
        /// </summary>
        /// <param name="reader">数据端</param>
        /// <returns>关键词出价后的报告</returns>
        private IEnumerable<AutoBidSummary> GetTaskAutoBidSummaryFromReader(SQLiteDataReader reader)
        {
            // Reads back each column that SaveAutoBidSummary writes, except AddTime.
            var list = new List<AutoBidSummary>();
            while (reader.Read())
            {
                var autoBidsummary = new AutoBidSummary();
                autoBidsummary.TaskId = int.Parse(reader["TaskId"].ToString());
                // Reverses the conversion SaveAutoBidSummary applies to StartTime and EndTime.
                autoBidsummary.StartTime = DbHelper.GetNoralTimeFromTimeStamp(reader["StartTime"].ToString());
                autoBidsummary.EndTime = DbHelper.GetNoralTimeFromTimeStamp(reader["EndTime"].ToString());
                autoBidsummary.WordTotalCount = int.Parse(reader["WordTotalCount"].ToString());
                autoBidsummary.UpTotalPrice = float.Parse(reader["UpTotalPrice"].ToString());
                autoBidsummary.DownTotalPrice = float.Parse(reader["DownTotalPrice"].ToString());
                autoBidsummary.ChangedTotalPrice = float.Parse(reader["ChangedTotalPrice"].ToString());
                autoBidsummary.OriginalTotalPrice = float.Parse(reader["OriginalTotalPrice"].ToString());
                autoBidsummary.UpPositionCount = int.Parse(reader["UpPositionCount"].ToString());
                autoBidsummary.DownPositionCount = int.Parse(reader["DownPositionCount"].ToString());
                autoBidsummary.SamePositionCount = int.Parse(reader["SamePositionCount"].ToString());
                autoBidsummary.UpPriceCount = int.Parse(reader["UpPriceCount"].ToString());
                autoBidsummary.DownPriceCount = int.Parse(reader["DownPriceCount"].ToString());
                autoBidsummary.SamePriceCount = int.Parse(reader["SamePriceCount"].ToString());
                autoBidsummary.CurrentTotalPrice = float.Parse(reader["CurrentTotalPrice"].ToString());
                list.Add(autoBidsummary);
            }
            // The reader is closed only after every row has been read into the list.
            reader.Close();
            return list;
        }
        /// <summary>
        /// 转换广告位分布字符串到数组
        /// </summary>
        /// <param name="strAdDistribution">广告位字符串</param>
        /// <returns>广告位数组类型</returns>
        private int[] GetAdDistribution(string strAdDistribution)
        {
            // Returns null, not an empty array, for a NULL or empty column. That matches what the
            // write methods store for a null distribution, so null reads back as null.
            if (string.IsNullOrEmpty(strAdDistribution))
            {
                return null;
            }
            // Example: "1,3,2" becomes {1,3,2}. Every piece must parse as an int, so text with an
            // empty piece, such as "1,,2" or a trailing comma, throws FormatException.
            string[] strdistribution = strAdDistribution.Split(new[] { ',' });
            return strdistribution.Select(p => int.Parse(p)).ToArray();
        }

        #endregion
    }
}
