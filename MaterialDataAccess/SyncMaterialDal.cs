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
        private static readonly object ObjectLocak = new object();
        /// <summary>
        /// 删除计划
        /// </summary>
        public void DelPlan(long accountId, long plandId)
        {
            try
            {
                var sql = @"delete from tblBaiduTuiguangKeyword  where Id in 
                                          (select tblBaiduTuiguangKeyword.Id from tblBaiduTuiguangKeyword join tblBaiduTuiguangUnit on tblBaiduTuiguangUnit.Id=tblBaiduTuiguangKeyword.UnitId
                                          join tblBaiduTuiguangPlan on tblBaiduTuiguangPlan.Id=tblBaiduTuiguangUnit.PlanId
                                          where tblBaiduTuiguangPlan.Id=@PlanId )";

                var sql2 = @"delete from tblBaiduTuiguangUnit where Id in 
                                 (select tblBaiduTuiguangUnit .Id from  tblBaiduTuiguangUnit 
                                 join tblBaiduTuiguangPlan on tblBaiduTuiguangPlan.Id=tblBaiduTuiguangUnit.PlanId
                                 where tblBaiduTuiguangPlan.Id=@PlanId)";

                var sql3 = @"delete from tblBaiduTuiguangPlan where Id=@PlanId";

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
                throw ex;
            }
        }

        public void DelAllPlan(long accountId)
        {
            try
            {

                var list = new ArrayList { "delete from tblBaiduTuiguangPlan", "delete from tblBaiduTuiguangUnit", "delete from tblBaiduTuiguangKeyword" };
                SqlLiteHelper.ExecuteSqlTran(list, accountId);


            }
            catch (Exception ex)
            {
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
                foreach (var logInfo in list)
                {
                    var para = new SqlPara();
                    para.Sql = "replace into [tblBaiduTuiguangPlan](Id,Name,Status,Pause,MPriceFactor,Budget,RegionTarget,LastUpdateTime) values(@Id,@Name,@Status,@Pause,@MPriceFactor,@Budget,@RegionTarget,strftime('%s','now','localtime'));";

                    var parameters = new[]
                                         {
                                             new SQLiteParameter("@Id",DbType.Int64){Value=logInfo.PlanId},
                                             new SQLiteParameter("@Name",DbType.String){Value=logInfo.PlanName},
                                             new SQLiteParameter("@Status",DbType.Int32){Value=logInfo.Status},
                                             new SQLiteParameter("@Pause",DbType.Int32){Value=logInfo.PauseStatus},
                                             new SQLiteParameter("@MPriceFactor",DbType.Decimal){ Value=string.IsNullOrEmpty(logInfo.MPriceFactor)?1d:Math.Round((double)float.Parse(logInfo.MPriceFactor),2) },
                                             new SQLiteParameter("@Budget",DbType.Decimal){Value=logInfo.Budget},
                                             new SQLiteParameter("@RegionTarget",DbType.String) { Value=logInfo.Region }
                                         };
                    para.Parameters = parameters;
                    listSqlPara.Add(para);
                }

                lock (ObjectLocak)
                {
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
        /// 保存推广单元
        /// </summary>
        public void SaveUnit(long accountId, long planID, IEnumerable<UnitEntity> list)
        {
            try
            {

                var listSqlPara = new List<SqlPara>();
                foreach (var logInfo in list)
                {
                    var para = new SqlPara();
                    para.Sql = "replace into [tblBaiduTuiguangUnit](Id,Name,Pause,Status,PlanId,UnitPrice,LastUpdateTime) values(@Id,@Name,@Pause,@Status,@PlanId,@UnitPrice,strftime('%s','now','localtime'));";

                    var parameters = new[]
                                         {
                                             new SQLiteParameter("@Id",DbType.Int64){Value=logInfo.Id},
                                             new SQLiteParameter("@Name",DbType.String){Value=logInfo.Name},
                                             new SQLiteParameter("@Pause",DbType.Int32){Value=logInfo.PauseStatus},
                                             new SQLiteParameter("@Status",DbType.Int32){Value=logInfo.Status},
                                             new SQLiteParameter("@PlanId",DbType.Int64) { Value=planID},
                                             new SQLiteParameter("@UnitPrice",DbType.Decimal){ Value=logInfo.Bid}
                                             
                                         };
                    para.Parameters = parameters;
                    listSqlPara.Add(para);
                }

                lock (ObjectLocak)
                {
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
                foreach (var logInfo in list)
                {

                    var para = new SqlPara();

                    para.Sql = "replace into [tblBaiduTuiguangKeyword](Id,Keyword,Status,Pause,IsExact,UnitId,PlanId,LastUpdateTime,LinkUrl,MobileLinkUrl,MatchType,Price,PcQScore,MQScore,PlanName,UnitName,Show, Click, Cost,Conversion, AvgPrice) \r\n                                                  values(@Id,@Keyword,@Status,@Pause,@IsExact,@UnitId,@PlanId,strftime('%s','now','localtime'),@LinkUrl,@MobileLinkUrl,@MatchType,@Price,@PcQScore,@MQScore,@PlanName,@UnitName,@Show, @Click, @Cost,@Conversion, @AvgPrice );";

                    var parameters = new[]
                                         {
                                             new SQLiteParameter("@Id",DbType.Int64){Value=logInfo.KeywordId},
                                             new SQLiteParameter("@Keyword",DbType.String){Value=logInfo.KeywordName},
                                             new SQLiteParameter("@Status",DbType.Int32){Value=logInfo.Status},
                                             new SQLiteParameter("@Pause",DbType.Int32){Value=logInfo.PauseStatus},
                                             new SQLiteParameter("@UnitId",DbType.Int64){Value=logInfo.UnitId},
                                             new SQLiteParameter("@PlanId",DbType.Int64){Value=logInfo.PlanId},
                                             new SQLiteParameter("@IsExact",DbType.Int16){Value=logInfo.ExactPhrase},
                                             new SQLiteParameter("@LinkUrl",DbType.String){Value=logInfo.LinkUrl},
                                             new SQLiteParameter("@MobileLinkUrl", DbType.String){Value=logInfo.MobileLinkUrl },
                                             new SQLiteParameter("@MatchType", DbType.Int32){Value=logInfo.MatchType},
                                             new SQLiteParameter("@Price", DbType.Decimal){Value=logInfo.Bid},
                                             new SQLiteParameter("@PcQScore", DbType.Int32){Value=logInfo.PcQScore},
                                             new SQLiteParameter("@MQScore", DbType.Int32){Value=logInfo.MQScore},
                                             new SQLiteParameter("@PlanName", DbType.String){Value=logInfo.PlanName},
                                             new SQLiteParameter("@UnitName", DbType.String){Value=logInfo.UnitName},
                                             new SQLiteParameter("@Show", DbType.Int32){Value=logInfo.Show},
                                             new SQLiteParameter("@Click", DbType.Int32){Value=logInfo.Click},
                                             new SQLiteParameter("@Conversion", DbType.Decimal){Value=logInfo.Conversion},
                                             new SQLiteParameter("@AvgPrice", DbType.Decimal){Value=logInfo.AvgPrice},
                                             new SQLiteParameter("@Cost", DbType.Decimal){Value=logInfo.Cost}
                                             
                                             
                                         };
                    para.Parameters = parameters;
                    listSqlPara.Add(para);
                }

                lock (ObjectLocak)
                {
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
        /// 删除监控文件夹
        /// </summary>
        public void DelMonitorFolder(long accountId)
        {
            try
            {
                
                const string sql = "delete from tblMonitorFolder";

                SqlLiteHelper.ExecuteSqlTran(sql, accountId);

            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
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
                foreach (var logInfo in list)
                {

                    var para = new SqlPara();

                    para.Sql = "replace into [tblMonitorFolder](AccountId,Id,Name,KeywordIds) values(@AccountId,@Id,@Name,@KeywordIds);";

                    var parameters = new[]
                                         {
                                             new SQLiteParameter("@AccountId",DbType.Int64){Value=accountId},
                                             new SQLiteParameter("@Id",DbType.Int64){Value=logInfo.Id},
                                             new SQLiteParameter("@Name",DbType.String){Value=logInfo.Name},
                                             new SQLiteParameter("@KeywordIds",DbType.String){Value=string.Join(",", logInfo.KeywordIds.Select(p => p.ToString()).ToArray())},
                                             
                                             
                                         };
                    para.Parameters = parameters;
                    listSqlPara.Add(para);


                   
                }

                lock (ObjectLocak)
                {
                    SqlLiteHelper.ExecuteSqlTran(listSqlPara, accountId);
                }
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                throw ex;
            }
        }

        
    }
}
