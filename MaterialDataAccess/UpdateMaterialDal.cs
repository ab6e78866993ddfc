/*
 * Updates cached plan, unit and keyword rows in an account's data database. Each method either
 * sets one column to one value for many ids or builds one parameterized statement per dictionary
 * entry. The work goes to SqlLiteHelper, either as a single statement through ExecuteNonQuery or
 * as a list of SqlPara through ExecuteSqlTran. Column names supplied by callers are checked
 * against an identifier pattern before being placed in SQL text. Failure handling differs: some
 * methods return false, others rethrow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace VALNOTRA.MaterialDataAccess
{
    internal class UpdateMaterialDal : IUpdateMaterialDal
    {
        /// <summary>
        /// Column names cannot be bound as parameters, so they are spliced into the SQL. Only names
        /// that start with a letter or underscore and continue with letters, digits or underscores
        /// pass: "Budget" and "Show_Prob" pass, "Name;" and "1Col" do not.
        /// </summary>
        private static bool IsValidColumnName(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$");
        }

        /// <summary>
        /// Sets one plan column to the same value on every listed id. The ids are longs, so the
        /// list from DbHelper.Concat holds only numbers and commas. An invalid name or any
        /// exception returns false.
        /// </summary>
        public bool UpdatePlanBaseProperty(long accountId, string propertyName, IEnumerable<long> objectIds,
            object value)
        {
            try
            {
                if (!IsValidColumnName(propertyName)) return false;
                var sql = "update  tblBaiduTuiguangPlan set  " + propertyName + "=@Value where Id  in  (" + DbHelper.Concat(objectIds) + ") "; 
                SQLiteParameter[] parameters =
                                           {
                                               new SQLiteParameter("@Value", value)
                                           };
                SqlLiteHelper.ExecuteNonQuery(sql, accountId, parameters);
                return true;

            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Builds one statement per entry so each plan gets its own value: {5: 100, 6: 0} sets plan
        /// 5 to 100 and plan 6 to 0. An invalid name returns false before anything is built.
        /// Exceptions are rethrown, unlike the overload above.
        /// </summary>
        public bool UpdatePlanBaseProperty(long accountId, string propertyName, IDictionary<long, object> objects)
        {
            try
            {
                if (!IsValidColumnName(propertyName)) return false;
                var listPar = new List<SqlPara>();
                foreach (var keyValuePair in objects)
                {
                    var sqlPara = new SqlPara();
                    string sql = "update  tblBaiduTuiguangPlan set  " + propertyName + "=@Value where Id=@Id;";
                    SQLiteParameter[] parameters =
                                               {
                                                   new SQLiteParameter("@Value",    keyValuePair.Value),
                                                   new SQLiteParameter("@Id",   keyValuePair.Key)
                                               };
                    sqlPara.Sql = sql;
                    sqlPara.Parameters = parameters;
                    listPar.Add(sqlPara);
                }
                SqlLiteHelper.ExecuteSqlTran(listPar, accountId);
            }
            catch (Exception ex)
            {

                throw;
            }
            return true;
        }

        /// <summary>
        /// Keyword counterpart of the first plan overload: an invalid name returns false, but
        /// exceptions are rethrown.
        /// </summary>
        public bool UpdateKeywordBaseProperty(long accountId, string propertyName, IEnumerable<long> objectIds,
            object value)
        {
            try
            {
                if (!IsValidColumnName(propertyName)) return false;
                var sql = "update  tblBaiduTuiguangKeyword set  " + propertyName + "=@Value where Id  in  (" + DbHelper.Concat(objectIds) + ") ";
                SQLiteParameter[] parameters =
                                           {
                                               new SQLiteParameter("@Value", value)
                                           };
                SqlLiteHelper.ExecuteNonQuery(sql, accountId, parameters);
                return true;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 更改关键词出价
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="keywordPrices"></param>
        /// <returns></returns>
        public bool UpdateKeywordPrice(long accountId, IDictionary<long, float> keywordPrices)
        {
            try
            {
                var listPar = new List<SqlPara>();
                foreach (var keyValuePair in keywordPrices)
                {
                    var sqlPara = new SqlPara();
                    sqlPara.Sql = "update tblBaiduTuiguangKeyword set Price=@Price where Id=@KeywordId";

                    // The float price is bound as Decimal and the id as Int64. Failures are
                    // written to the default logger and reported as false.
                    var parameters = new[]
                                               {
                                                   new SQLiteParameter("@Price", DbType.Decimal) {Value = keyValuePair.Value},
                                                   new SQLiteParameter("@KeywordId", DbType.Int64) {Value = keyValuePair.Key}
                                               };
                    sqlPara.Parameters = parameters;
                    listPar.Add(sqlPara);
                }
                SqlLiteHelper.ExecuteSqlTran(listPar, accountId);
                return true;
            }
            catch (Exception exception)
            {
                Common.LogHandlerService.DefaultLogger.WriteLog(exception);
                return false;
            }
        }

        /// <summary>
        /// 更改计划的状态
        /// </summary>
        /// <param name="planInfos"></param>
        public bool UpdatePlanBaseInfo(long accountId, IDictionary<long, float[]> planInfos)
        {
            try
            {
                var listPar = new List<SqlPara>();
                foreach (var keyValuePair in planInfos)
                {
                    var sqlPara = new SqlPara();
                    string sql =
                        "update tblBaiduTuiguangPlan set Status=@Status,Pause=@Pause,MPriceFactor=@MPriceFactor where Id=@Id;";

                    // Each array is read by position: [0] Status, [1] Pause, [3] MPriceFactor, and
                    // [2] is not read. Arrays therefore need at least four items, or indexing
                    // throws and the exception is rethrown. Example: 42 → {1, 0, 9, 1.5} sets
                    // Status 1, Pause 0 and MPriceFactor 1.5.
                    SQLiteParameter[] parameters =
                                               {
                                                   new SQLiteParameter("@Status", DbType.Int32) {Value = keyValuePair.Value[0]},
                                                   new SQLiteParameter("@Pause", DbType.Int32) {Value = keyValuePair.Value[1]},
                                                   new SQLiteParameter("@MPriceFactor", DbType.Decimal) {Value = keyValuePair.Value[3]},
                                                   new SQLiteParameter("@Id", DbType.Int64) {Value = keyValuePair.Key}
                                               };
                    sqlPara.Sql = sql;
                    sqlPara.Parameters = parameters;
                    listPar.Add(sqlPara);
                }
                SqlLiteHelper.ExecuteSqlTran(listPar, accountId);
            }
            catch (Exception ex)
            {
                throw;

            }
            return true;
        }

        /// <summary>
        /// 更改单元的状态
        /// </summary>
        /// <param name="unitInfos"></param>
        public bool UpdateUnitBaseInfo(long accountId, IDictionary<long, float[]> unitInfos)
        {
            try
            {
                var listPar = new List<SqlPara>();
                foreach (var keyValuePair in unitInfos)
                {
                    var sqlPara = new SqlPara();
                    string sql =
                        "update tblBaiduTuiguangUnit set Status=@Status,Pause=@Pause,UnitPrice=@UnitPrice where Id=@Id;";

                    // The unit layout differs: [0] UnitPrice, [1] Status, [2] Pause, so arrays
                    // need at least three items; {12.5, 1, 0} sets price 12.5, status 1 and pause
                    // 0.
                    SQLiteParameter[] parameters =
                                               {
                                                   new SQLiteParameter("@Status", DbType.Int32) {Value = keyValuePair.Value[1]},
                                                   new SQLiteParameter("@Pause", DbType.Int32) {Value = keyValuePair.Value[2]},
                                                   new SQLiteParameter("@UnitPrice", DbType.Decimal) {Value = keyValuePair.Value[0]},
                                                   new SQLiteParameter("@Id", DbType.Int64) {Value = keyValuePair.Key}
                                               };
                    sqlPara.Sql = sql;
                    sqlPara.Parameters = parameters;
                    listPar.Add(sqlPara);
                }
                SqlLiteHelper.ExecuteSqlTran(listPar, accountId);
            }
            catch (Exception ex)
            {
                throw;

            }
            return true;
        }

        /// <summary>
        /// 更改关键词的状态
        /// </summary>
        /// <param name="keywordInfos"></param>
        public bool UpdateKeywordBaseInfo(long accountId, IDictionary<long, float[]> keywordInfos)
        {
            try
            {
                var listPar = new List<SqlPara>();
                foreach (var keyValuePair in keywordInfos)
                {
                    var sqlPara = new SqlPara();
                    string sql =
                        "update tblBaiduTuiguangKeyword set Status=@Status,Pause =@Pause,Price=@Price ,MatchType =@MatchType,PcQScore=@PcQScore ,MQScore=@MQScore  where Id=@Id;";

                    // The keyword layout is [0] Price, [1] Status, [2] Pause, [3] MatchType, [4]
                    // PcQScore and [6] MQScore, and [5] is not read, so arrays need at least seven
                    // items. The integer columns receive float values through Int32 or Int64
                    // parameters.
                    SQLiteParameter[] parameters =
                                               {
                                                   new SQLiteParameter("@Status", DbType.Int32) {Value = keyValuePair.Value[1]},
                                                   new SQLiteParameter("@Pause", DbType.Int32) {Value = keyValuePair.Value[2]},
                                                   new SQLiteParameter("@Price", DbType.Decimal) {Value = keyValuePair.Value[0]},
                                                   new SQLiteParameter("@MatchType", DbType.Int64) {Value = keyValuePair.Value[3]},
                                                   new SQLiteParameter("@PcQScore", DbType.Int32) {Value = keyValuePair.Value[4]},
                                                   new SQLiteParameter("@MQScore", DbType.Int32) {Value = keyValuePair.Value[6]},
                                                   new SQLiteParameter("@Id", DbType.Int64) {Value = keyValuePair.Key}
                                               };
                    sqlPara.Sql = sql;
                    sqlPara.Parameters = parameters;
                    listPar.Add(sqlPara);
                }
                SqlLiteHelper.ExecuteSqlTran(listPar, accountId);
            }
            catch (Exception ex)
            {
                throw;

            }
            return true;
        }
    }
}
