/*
 * Opens per-task bid-log databases and writes batches into them. GetSqLiteConnection ensures the
 * folder and the Log_{taskId} file exist. It creates and version-stamps a new file, or hands an
 * existing one to the log upgrade, and then returns a fresh, unopened connection that the caller
 * must open and dispose. ExecuteSqlTran uses that connection to run a whole batch in one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace VALNOTRA.MaterialDataAccess
{
    /// <summary>
    /// sqlite数据库访问类，用于自动出价日志
    /// </summary>
    internal class SqlLiteAutoBidLogHelper
    {

        /// <summary>
        /// 通过用户id和任务id获取sqlLite连接
        /// </summary>
        /// <param name="userId">用户id</param>
        /// <param name="taskId">任务id</param>
        /// <returns>返回连接对象</returns>
        public static SQLiteConnection GetSqLiteConnection(long userId, int taskId)
        {
            //判断是否存在数据库，不存在创建并初始化表

            var filepath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + ConfigurationManager.AppSettings["BaiduTuiguangTaskDB"];
            // This is the same folder and file name that DBUpgradeHelper.DelTaskDbFile removes.
            var dbname ="Log_"+ taskId;
            string path = Path.Combine(filepath, dbname);

            //先检查文件夹是否存在，不存在创建
            var dir = new DirectoryInfo(filepath);
            if (!dir.Exists) Directory.CreateDirectory(filepath);
            if (!File.Exists(path))
            {
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + path))
                {

                    // The file is created first. PrepareCommand then opens the connection on it,
                    // runs the log-table script, and the version is stamped last.
                    SQLiteConnection.CreateFile(path);
                    SQLiteCommand command = new SQLiteCommand();
                    SqlLiteAutoBidLogHelper.PrepareCommand(command, connection, DBUpgradeHelper.GetSqlForLog(),null);
                    command.ExecuteNonQuery();

                    DBUpgradeHelper.SetVersion(command, DBUpgradeHelper.TaskLogCurrentVersion);
                    command.Dispose();
                }
            }
            else
            {
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + path))
                {
                    //升级数据库
                    SQLiteCommand command = new SQLiteCommand();
                    // The upgrade step only needs a command on an open connection, so the text is
                    // left empty.
                    SqlLiteAutoBidLogHelper.PrepareCommand(command, connection, "", null);
                    DBUpgrader.TaskLogDbUpgrade(command);
                    command.Dispose();
                }
            }
            //获取数据库连接
            return new SQLiteConnection("Data Source=" + path);
        }
        /// <summary>
        /// Opens the connection only when it is not already open, so one connection can be prepared
        /// repeatedly. It clears old parameters, sets a 30-second timeout and adds the given
        /// parameters unless the array is null.
        /// </summary>
        private static void PrepareCommand(SQLiteCommand cmd, SQLiteConnection conn, string cmdText, params SQLiteParameter[] p)
        {

            if (conn.State != ConnectionState.Open) conn.Open();

            cmd.Parameters.Clear();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            cmd.CommandType = CommandType.Text;
            cmd.CommandTimeout = 30;
            if (p != null) cmd.Parameters.AddRange(p);
        }
        /// <summary>
        /// 批量执行sql语句
        /// </summary>
        /// <param name="listSql">执行sql的实体集合</param>
        /// <param name="userId">用户id</param>
        /// <param name="taskId">计划任务id</param>
        public static void ExecuteSqlTran(List<SqlPara> listSql
            , long userId, int taskId)
        {
            using (SQLiteConnection conn = GetSqLiteConnection(userId, taskId))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = conn;
                SQLiteTransaction tx = conn.BeginTransaction();
                cmd.Transaction = tx;
                try
                {
                    foreach (var para in listSql)
                    {
                        cmd.Parameters.Clear();
                        var sql = para.Sql;
                        // Entries whose trimmed text is empty or one character long, such as ";",
                        // are skipped.
                        if (sql.Trim().Length > 1)
                        {
                            cmd.CommandText = sql;
                            if (para.Parameters != null)
                                cmd.Parameters.AddRange(para.Parameters);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Commits only after every statement has run, so the batch is applied as a
                    // whole.
                    tx.Commit();
                }
                catch (SQLiteException E)
                {
                    // A SQLiteException is logged, rolled back and rethrown. Other exception types
                    // leave the method uncaught.
                    DbHelper.DbRecordLog(E);
                    tx.Rollback();
                    throw;
                }
            }
        }
    }
}
