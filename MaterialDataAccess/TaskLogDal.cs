/*
 * Turns a sequence of automatic bid results into parameterised inserts for one task's bid log and
 * writes them as a single batch through SqlLiteAutoBidLogHelper.ExecuteSqlTran. Any exception is
 * logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VALNOTRA.Autobid.Common.KeywordModel;
using System.Data.SQLite;

namespace VALNOTRA.MaterialDataAccess
{
    internal class TaskLogDal : ITaskLogDal
    {
        public void SaveAutoBidLog(long accountId, int taskId, IEnumerable<AutoBidLog> autoBidLogs)
        {
            try
            {
                // The insert has no column list, so the nine values fill the columns by position
                // and must keep the table's column order.
                string sql = "insert into tblBidLog values (@TaskId,@KeywordId,@Status,@Price,@NewBid,@PositionType,@CurrentPosition,@TargetPosition,@CreateDateTime)";
                var strList = new List<SqlPara>();
                foreach (var autoBidLog in autoBidLogs)
                {
                    var sqlpara=new SqlPara();
                    // A new array is built for every log, because each SqlPara keeps its own
                    // parameters; TaskId comes from the argument, not from the log entry.
                    var param = new[]{
					new SQLiteParameter("@TaskId",DbType.Int32)     {  Value = taskId},
                    new SQLiteParameter("@KeywordId",DbType.Int64)     {  Value = autoBidLog.KeywordId},
					new SQLiteParameter("@Status",DbType.Int32)     {  Value = autoBidLog.Status},
					new SQLiteParameter("@Price",DbType.Decimal)     {  Value = autoBidLog.Price},
					new SQLiteParameter("@NewBid",DbType.Decimal)     {  Value = autoBidLog.NewBid},
					new SQLiteParameter("@PositionType",DbType.Int32)     {  Value = autoBidLog.PositionType},
					new SQLiteParameter("@CurrentPosition",DbType.Int32)     {  Value = autoBidLog.CurrentPosition},
					new SQLiteParameter("@TargetPosition",DbType.Int32)     {  Value = autoBidLog.TargetPosition},
					new SQLiteParameter("@CreateDateTime",DbType.Int32)     {  Value = DbHelper.ConvertDateTimeToTimeStamp(autoBidLog.CreateDateTime)}
					};
                    sqlpara.Sql = sql;
                    sqlpara.Parameters = param;
                    strList.Add(sqlpara);
                }
                // Nothing is written until the whole sequence has been enumerated; an empty
                // sequence yields an empty batch.
                SqlLiteAutoBidLogHelper.ExecuteSqlTran(strList, accountId, taskId);
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                throw ex;
            }

        }
    }
}
