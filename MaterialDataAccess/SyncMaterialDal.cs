/*
 * Keeps a local SQLite copy of an advertising account's plans, units, keywords and monitor
 * folders. Each save method turns its entities into one parameterized "replace into" statement
 * apiece and hands the whole batch, with the account id, to SqlLiteHelper.ExecuteSqlTran in one
 * call. Every batch of parameterized statements runs inside one static lock shared by all
 * instances. Failures are logged through DbHelper.DbRecordLog and rethrown, except in DelPlan,
 * which rethrows without logging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Ajax.Supplier;
using VALNOTRA.Common;
using System.Data.SQLite;
using VALNOTRA.Ajax.Supplier.AjaxModel;

namespace VALNOTRA.MaterialDataAccess
{
    /// <summary>
    /// 同步物料
    /// </summary>
    internal class SyncMaterialDal : ISyncMaterialDal
    {
        /// <summary>
        /// Static, so one lock object serves every instance in the process and batches from
        /// different instances never run at the same time.
        /// </summary>
        private static readonly object ObjectLocak = new object();
        /// <summary>
        /// 删除计划
        /// </summary>
        public void DelPlan(long accountId, long plandId)
        {
            try
            {
                // Picks the plan's keywords by joining keyword to unit to plan, so only keywords
                // whose UnitId matches a unit row of that plan are deleted.
                var sql = @"delete from tblBaiduTuiguangKeyword  where Id in 
                                          (select tblBaiduTuiguangKeyword.Id from tblBaiduTuiguangKeyword join tblBaiduTuiguangUnit on tblBaiduTuiguangUnit.Id=tblBaiduTuiguangKeyword.UnitId
                                          join tblBaiduTuiguangPlan on tblBaiduTuiguangPlan.Id=tblBaiduTuiguangUnit.PlanId
                                          where tblBaiduTuiguangPlan.Id=@PlanId )";

                // Deletes the plan's units. This has to run after the keyword delete, because that
                // statement reaches keywords only through these unit rows.
                var sql2 = @"delete from tblBaiduTuiguangUnit where Id in 
                                 (select tblBaiduTuiguangUnit .Id from  tblBaiduTuiguangUnit 
                                 join tblBaiduTuiguangPlan on tblBaiduTuiguangPlan.Id=tblBaiduTuiguangUnit.PlanId
                                 where tblBaiduTuiguangPlan.Id=@PlanId)";

                // The plan row goes last. Both earlier subqueries join through
                // tblBaiduTuiguangPlan, so deleting it first would leave them matching nothing and
                // the plan's units and keywords would stay in the tables.
                var sql3 = @"delete from tblBaiduTuiguangPlan where Id=@PlanId";

                // The three statements are batched in the order keywords, units, plan, which the
                // joins above need. Each statement gets its own parameter object carrying the same
                // plan id.
                var list = new List<SqlPara>
                               {
                                   new SqlPara { Sql = sql, Parameters = new[] { new SQLiteParameter("@PlanId", DbType.Int64) { Value = plandId } } },
                                   new SqlPara { Sql = sql2, Parameters = new[] { new SQLiteParameter("@PlanId", DbType.Int64) { Value = plandId } } },
                                   new SqlPara { Sql = sql3, Parameters = new[] { new SQLiteParameter("@PlanId", DbType.Int64) { Value = plandId } } }
                               };

                lock (ObjectLocak)
                {
                    SqlLiteHelper.ExecuteSqlTran(list, accountId);
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this catch rethrows without writing a log entry.
                throw ex;
            }
        }

        public void DelAllPlan(long accountId)
        {
            try
            {

                // Plain strings with no parameters and no filter, so every row in the three tables
                // is removed. Each delete is unconditional, so here the order of the tables does
                // not matter.
                var list = new ArrayList { "delete from tblBaiduTuiguangPlan", "delete from tblBaiduTuiguangUnit", "delete from tblBaiduTuiguangKeyword" };
                SqlLiteHelper.ExecuteSqlTran(list, accountId);


            }
            catch (Exception ex)
            {
                // The error is logged before it is rethrown, so callers still see the failure.
                DbHelper.DbRecordLog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// 保存计划
        /// </summary>
        public void SavePlan(long accountId, IEnumerable<PlanEntity> list)
        {
            try
            {


                var listSqlPara = new List<SqlPara>();
                foreach (var plan in list)
                {
                    var para = new SqlPara();
                    // "replace into" makes SQLite drop any row that clashes on a key and insert
                    // the new one, so saving a plan again overwrites the whole row. LastUpdateTime
                    // is computed by SQLite as Unix seconds of local time. For example, at UTC+8
                    // the stored value is 28800 larger than the true epoch seconds.
                    para.Sql = "replace into [tblBaiduTuiguangPlan](Id,Name,Status,Pause,MPriceFactor,Budget,RegionTarget,LastUpdateTime) values(@Id,@Name,@Status,@Pause,@MPriceFactor,@Budget,@RegionTarget,strftime('%s','now','localtime'));";

                    // An empty or null MPriceFactor becomes 1. Any other value is parsed as float
                    // with the current culture, widened to double and rounded to two places:
                    // "1.256" is stored as 1.26. A non-numeric string throws while the batch is
                    // still being built, so nothing from the call is written.
                    var parameters = new[]
                                         {
                                             new SQLiteParameter("@Id",DbType.Int64){Value=plan.PlanId},
                                             new SQLiteParameter("@Name",DbType.String){Value=plan.PlanName},
                                             new SQLiteParameter("@Status",DbType.Int32){Value=plan.Status},
                                             new SQLiteParameter("@Pause",DbType.Int32){Value=plan.PauseStatus},
                                             new SQLiteParameter("@MPriceFactor",DbType.Decimal){ Value=string.IsNullOrEmpty(plan.MPriceFactor)?1d:Math.Round((double)float.Parse(plan.MPriceFactor),2) },
                                             new SQLiteParameter("@Budget",DbType.Decimal){Value=plan.Budget},
                                             new SQLiteParameter("@RegionTarget",DbType.String) { Value=plan.Region }
                                         };
                    para.Parameters = parameters;
                    listSqlPara.Add(para);
                }

                lock (ObjectLocak)
                {
                    // One call writes the whole batch. An empty input list still reaches the
                    // helper, with an empty batch.
                    SqlLiteHelper.ExecuteSqlTran(listSqlPara, accountId);
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so a failed save is not silently ignored.
                DbHelper.DbRecordLog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// 保存推广单元
        /// </summary>
        public void SaveUnit(long accountId, long planID, IEnumerable<UnitEntity> list)
        {
            try
            {

                var listSqlPara = new List<SqlPara>();
                foreach (var unit in list)
                {
                    var para = new SqlPara();
                    // Units are keyed by their own Id, and any existing row with that Id is
                    // replaced.
                    para.Sql = "replace into [tblBaiduTuiguangUnit](Id,Name,Pause,Status,PlanId,UnitPrice,LastUpdateTime) values(@Id,@Name,@Pause,@Status,@PlanId,@UnitPrice,strftime('%s','now','localtime'));";

                    // PlanId comes from the planID argument, not from the unit, so every unit in
                    // this call is filed under that one plan. The unit's Bid is stored as
                    // UnitPrice.
                    var parameters = new[]
                                         {
                                             new SQLiteParameter("@Id",DbType.Int64){Value=unit.Id},
                                             new SQLiteParameter("@Name",DbType.String){Value=unit.Name},
                                             new SQLiteParameter("@Pause",DbType.Int32){Value=unit.PauseStatus},
                                             new SQLiteParameter("@Status",DbType.Int32){Value=unit.Status},
                                             new SQLiteParameter("@PlanId",DbType.Int64) { Value=planID},
                                             new SQLiteParameter("@UnitPrice",DbType.Decimal){ Value=unit.Bid}
                                             
                                         };
                    para.Parameters = parameters;
                    listSqlPara.Add(para);
                }

                lock (ObjectLocak)
                {
                    // Holds the shared lock so this batch cannot interleave with a plan or keyword
                    // batch from another thread.
                    SqlLiteHelper.ExecuteSqlTran(listSqlPara, accountId);
                }
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// 保存关键词
        /// </summary>
        public void SaveKeywords(long accountId, IEnumerable<KeywordEntity> list)
        {
            try
            {
                var listSqlPara = new List<SqlPara>();
                foreach (var keyword in list)
                {

                    var para = new SqlPara();

                    // Besides its ids, each keyword row stores PlanName and UnitName as copies,
                    // together with its statistics (Show, Click, Cost, Conversion, AvgPrice). A
                    // keyword can therefore be shown without joining the plan and unit tables.
                    para.Sql = "replace into [tblBaiduTuiguangKeyword](Id,Keyword,Status,Pause,IsExact,UnitId,PlanId,LastUpdateTime,LinkUrl,MobileLinkUrl,MatchType,Price,PcQScore,MQScore,PlanName,UnitName,Show, Click, Cost,Conversion, AvgPrice) \r\n                                                  values(@Id,@Keyword,@Status,@Pause,@IsExact,@UnitId,@PlanId,strftime('%s','now','localtime'),@LinkUrl,@MobileLinkUrl,@MatchType,@Price,@PcQScore,@MQScore,@PlanName,@UnitName,@Show, @Click, @Cost,@Conversion, @AvgPrice );";

                    // Values are bound by parameter name, so Cost sitting last here while it is
                    // third from last in the VALUES list does not matter. ExactPhrase is bound as
                    // Int16 into IsExact, and Bid into Price.
                    var parameters = new[]
                                         {
                                             new SQLiteParameter("@Id",DbType.Int64){Value=keyword.KeywordId},
                                             new SQLiteParameter("@Keyword",DbType.String){Value=keyword.KeywordName},
                                             new SQLiteParameter("@Status",DbType.Int32){Value=keyword.Status},
                                             new SQLiteParameter("@Pause",DbType.Int32){Value=keyword.PauseStatus},
                                             new SQLiteParameter("@UnitId",DbType.Int64){Value=keyword.UnitId},
                                             new SQLiteParameter("@PlanId",DbType.Int64){Value=keyword.PlanId},
                                             new SQLiteParameter("@IsExact",DbType.Int16){Value=keyword.ExactPhrase},
                                             new SQLiteParameter("@LinkUrl",DbType.String){Value=keyword.LinkUrl},
                                             new SQLiteParameter("@MobileLinkUrl", DbType.String){Value=keyword.MobileLinkUrl },
                                             new SQLiteParameter("@MatchType", DbType.Int32){Value=keyword.MatchType},
                                             new SQLiteParameter("@Price", DbType.Decimal){Value=keyword.Bid},
                                             new SQLiteParameter("@PcQScore", DbType.Int32){Value=keyword.PcQScore},
                                             new SQLiteParameter("@MQScore", DbType.Int32){Value=keyword.MQScore},
                                             new SQLiteParameter("@PlanName", DbType.String){Value=keyword.PlanName},
                                             new SQLiteParameter("@UnitName", DbType.String){Value=keyword.UnitName},
                                             new SQLiteParameter("@Show", DbType.Int32){Value=keyword.Show},
                                             new SQLiteParameter("@Click", DbType.Int32){Value=keyword.Click},
                                             new SQLiteParameter("@Conversion", DbType.Decimal){Value=keyword.Conversion},
                                             new SQLiteParameter("@AvgPrice", DbType.Decimal){Value=keyword.AvgPrice},
                                             new SQLiteParameter("@Cost", DbType.Decimal){Value=keyword.Cost}
                                             
                                             
                                         };
                    para.Parameters = parameters;
                    listSqlPara.Add(para);
                }

                lock (ObjectLocak)
                {
                    // The shared lock covers the keyword batch, the largest of the saves.
                    SqlLiteHelper.ExecuteSqlTran(listSqlPara, accountId);
                }

            }
            catch (Exception ex)
            {
                // Logged, then rethrown to the caller.
                DbHelper.DbRecordLog(ex);
                throw ex;
            }
        }


        /// <summary>
        /// 删除监控文件夹
        /// </summary>
        public void DelMonitorFolder(long accountId)
        {
            try
            {
                
                // Removes every monitor folder row with no filter. Callers clear the table this
                // way before SaveMonitorFolder writes a fresh set.
                const string sql = "delete from tblMonitorFolder";

                // Passes a single SQL string rather than a list of SqlPara, and this call does not
                // take the shared lock.
                SqlLiteHelper.ExecuteSqlTran(sql, accountId);

            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                // Logged, then rethrown.
                throw ex;
            }
        }

        /// <summary>
        /// 保存监控文件夹
        /// </summary>
        public void SaveMonitorFolder(long accountId, IEnumerable<MonitorFolderEntity> list)
        {
            try
            {
                var listSqlPara = new List<SqlPara>();
                foreach (var folder in list)
                {

                    var para = new SqlPara();

                    // AccountId is written as a column of each folder row, taken from the method
                    // argument rather than from the folder entity.
                    para.Sql = "replace into [tblMonitorFolder](AccountId,Id,Name,KeywordIds) values(@AccountId,@Id,@Name,@KeywordIds);";

                    // KeywordIds is flattened to a comma-separated string: ids 11, 12 and 13
                    // become "11,12,13", and an empty collection becomes an empty string. A null
                    // KeywordIds makes Select throw before anything is written.
                    var parameters = new[]
                                         {
                                             new SQLiteParameter("@AccountId",DbType.Int64){Value=accountId},
                                             new SQLiteParameter("@Id",DbType.Int64){Value=folder.Id},
                                             new SQLiteParameter("@Name",DbType.String){Value=folder.Name},
                                             new SQLiteParameter("@KeywordIds",DbType.String){Value=string.Join(",", folder.KeywordIds.Select(p => p.ToString()).ToArray())},
                                             
                                             
                                         };
                    para.Parameters = parameters;
                    listSqlPara.Add(para);


                   
                }

                lock (ObjectLocak)
                {
                    // The folder batch goes through the same lock as the plan, unit and keyword
                    // batches.
                    SqlLiteHelper.ExecuteSqlTran(listSqlPara, accountId);
                }
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                // Logged, then rethrown.
                throw ex;
            }
        }

        
    }
}
