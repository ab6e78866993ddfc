/*
 * Opens connections to three kinds of local SQLite files and wraps them in query, reader, scalar
 * and transactional batch helpers. The three kinds are a single system settings database, one
 * database per account and one per task. On first use, each GetSqLiteConnection overload creates
 * the folder and file, runs the schema script and stores the version; otherwise it runs the
 * matching upgrader. It then returns a fresh, unopened connection, so every helper below goes
 * through that create-or-upgrade check before its own work. PrepareCommand is the shared step that
 * opens a connection and binds text and parameters, while the transactional helpers open the
 * connection themselves and reuse one command for every statement in a batch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Collections;
using Dapper;

namespace VALNOTRA.MaterialDataAccess
{
    /// <summary>
    /// Holds no state: every helper builds, uses and disposes its own connection, so nothing
    /// carries over from one call to the next.
    /// </summary>
    internal class SqlLiteHelper
    {
        /// <summary>
        /// 创建SQLite系统配置数据库文件
        /// </summary>
        /// <returns></returns>
        public static SQLiteConnection GetSqLiteConnection()
        {
            var databaseName = "SystemData.db";
            // The app setting is appended by plain string concatenation, not Path.Combine, so it
            // must begin with a path separator, e.g. "%LOCALAPPDATA%" + "\VALNOTRA\Sys" gives
            // "%LOCALAPPDATA%\VALNOTRA\Sys"; a missing setting concatenates as an empty string and
            // leaves the bare LocalApplicationData folder.
            var pathToDatabase = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) +
                                 System.Configuration.ConfigurationManager.AppSettings["BaiduTuiguangSystemDataDB"];

            string databasePath = Path.Combine(pathToDatabase, databaseName);
            var db = new DirectoryInfo(pathToDatabase);
            // The folder must exist before CreateFile, which does not create missing directories.
            if (!db.Exists)
            {
                Directory.CreateDirectory(pathToDatabase);
            }
            // The file's absence is the only sign of a first run; an existing file, even an empty
            // one, always takes the upgrade branch.
            if (!File.Exists(databasePath))
            {
                using (var connection = new SQLiteConnection("Data Source=" + databasePath))
                {
                    //创建数据库文件
                    SQLiteConnection.CreateFile(databasePath);
                    //执行创建数据库sql
                    var command = new SQLiteCommand();
                    // PrepareCommand opens the connection on the file just created and loads the
                    // whole creation script as one command; the null argument leaves the parameter
                    // list empty.
                    PrepareCommand(command, connection, DBUpgradeHelper.GetSqlForSystemData(), null);
                    command.ExecuteNonQuery();
                    // Stores the version the freshly built schema corresponds to, through the same
                    // command and still-open connection, before the using block disposes it.
                    DBUpgradeHelper.SetVersion(command, DBUpgradeHelper.SystemDataDbCurrentionVersion);
                    command.Dispose();
                } 
            }
            else
            {
                using (var connection = new SQLiteConnection("Data Source=" + databasePath))
                {
                    var command = new SQLiteCommand();
                    // Empty command text: this call only opens the connection and binds it to the
                    // command that the upgrader receives.
                    PrepareCommand(command, connection, "", null);
                    //执行数据库升级
                    DBUpgrader.SystemDataDbUpdUpgrade(command);
                    command.Dispose();
                }
            }

            // The connection used above has already been disposed; this is a new, closed
            // connection, and the caller owns opening and disposing it.
            return new SQLiteConnection("Data Source=" + databasePath);
        }

        /// <summary>
        /// 创建SQLite一个账号的数据库文件
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static SQLiteConnection GetSqLiteConnection(long userId)
        {
            var pathToDatabase = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) +
                                 System.Configuration.ConfigurationManager.AppSettings["BaiduTuiguangMaterialDB"];
            // No file extension is added, e.g. userId 1001 gives the file Account_1001 in the
            // account folder.
            string databaseName = "Account_" + userId;
            string databasePath = Path.Combine(pathToDatabase, databaseName);
            var db = new DirectoryInfo(pathToDatabase);
            if (!db.Exists)
            {
                Directory.CreateDirectory(pathToDatabase);
            }
            if (!File.Exists(databasePath))
            {
                using (var connection = new SQLiteConnection("Data Source=" + databasePath))
                {
                    //创建数据库文件
                    SQLiteConnection.CreateFile(databasePath);
                    //执行创建数据库sql
                    var command = new SQLiteCommand();
                    PrepareCommand(command, connection, DBUpgradeHelper.GetSqlForAccountData(), null);
                    command.ExecuteNonQuery();
                    //设置当前版本
                    DBUpgradeHelper.SetVersion(command, DBUpgradeHelper.MaterialDbCurrentVersion);
                    command.Dispose();
                }
            }
            else
            {
                using (var connection = new SQLiteConnection("Data Source=" + databasePath))
                {
                    var command = new SQLiteCommand();
                    PrepareCommand(command, connection, "", null);
                    //执行数据库升级
                    DBUpgrader.MaterialDbUpdUpgrade(command);
                    command.Dispose();
                }
            }
            return new SQLiteConnection("Data Source=" + databasePath);
        }

        /// <summary>
        /// 创建SQLite一个任务的数据库文件
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public static SQLiteConnection GetSqLiteConnection(long userId, int taskId)
        {
            var pathToDatabase = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) +
                                 System.Configuration.ConfigurationManager.AppSettings["BaiduTuiguangTaskDB"];
            // The file name comes from taskId alone, e.g. taskId 7 gives Task_7, so two users with
            // the same task id resolve to the same file.
            string databaseName = "Task_" + taskId;
            string databasePath = Path.Combine(pathToDatabase, databaseName);
            var db = new DirectoryInfo(pathToDatabase);
            if (!db.Exists)
            {
                Directory.CreateDirectory(pathToDatabase);
            }
            if (!File.Exists(databasePath))
            {
                using (var connection = new SQLiteConnection("Data Source=" + databasePath))
                {
                    //创建数据库文件
                    SQLiteConnection.CreateFile(databasePath);
                    //执行创建数据库sql
                    var command = new SQLiteCommand();
                    PrepareCommand(command, connection, DBUpgradeHelper.GetSqlForTask(), null);
                    command.ExecuteNonQuery();
                    DBUpgradeHelper.SetVersion(command, DBUpgradeHelper.TaskDbCurrentVersion);
                    command.Dispose();
                }
            }
            else
            {
                //执行数据库升级
                using (var connection = new SQLiteConnection("Data Source=" + databasePath))
                {
                    var command = new SQLiteCommand();
                    PrepareCommand(command, connection, "", null);
                    DBUpgrader.TaskDbUpdUpgrade(command);
                    command.Dispose();
                }
            }
            return new SQLiteConnection("Data Source=" + databasePath);
        }

        /// <summary>
        /// 针对一个账户数据库
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="accountId"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static DataSet ExecuteDataset(string cmdText, long accountId, params SQLiteParameter[] p)
        {
            // The DataSet is filled while the connection is open and stays usable after the using
            // block closes it, because it holds its own copy of the rows.
            var ds = new DataSet();
            var cmd = new SQLiteCommand();
            using (var conn = GetSqLiteConnection(accountId))
            {
                PrepareCommand(cmd, conn, cmdText, p);
                var da = new SQLiteDataAdapter(cmd);
                da.Fill(ds);
            }
            return ds;
        }

        public static IEnumerable<T> ExecuteList<T>(string cmdText, long accountId)
        {
            using (var conn = GetSqLiteConnection(accountId))
            {
                // Dapper's Query buffers its results by default, so the rows are already read into
                // memory before the using block disposes the connection.
                return conn.Query<T>(cmdText, null);
            }
        }

        public static IEnumerable< T> ExecuteList<T>(string cmdText)
        {
            using (var conn = GetSqLiteConnection())
            {
                // Same as above but against the system settings database.
                return conn.Query<T>(cmdText, null);
            }
        }

        /// <summary>
        /// Runs one statement on the system settings database and returns the affected row count;
        /// the next two overloads target an account file and a task file.
        /// </summary>
        public static int ExecuteNonQuery(string cmdText, params SQLiteParameter[] p)
        {
            var cmd = new SQLiteCommand();
            using (var conn = GetSqLiteConnection())
            {
                PrepareCommand(cmd, conn, cmdText, p);
                return cmd.ExecuteNonQuery();
            }
        }

        public static int ExecuteNonQuery(string cmdText, long accountId, params SQLiteParameter[] p)
        {
            var cmd = new SQLiteCommand();
            using (var conn = GetSqLiteConnection(accountId))
            {
                PrepareCommand(cmd, conn, cmdText, p);
                return cmd.ExecuteNonQuery();
            }
        }

        public static int ExecuteNonQuery(string cmdText, long accountId, int taskId, params SQLiteParameter[] p)
        {
            var cmd = new SQLiteCommand();
            using (var conn = GetSqLiteConnection(accountId, taskId))
            {
                PrepareCommand(cmd, conn, cmdText, p);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 一个对数据库的连接，特别的实例应用
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="accountId"></param>
        /// <param name="taskId"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static SQLiteDataReader ExecuteReader(string cmdText, long accountId, int taskId,
                                                       params SQLiteParameter[] p)
        {
            var cmd = new SQLiteCommand();
            // Not in a using block: on success the reader takes ownership of this connection.
            var conn = GetSqLiteConnection(accountId, taskId);
            try
            {
                PrepareCommand(cmd, conn, cmdText, p);
                // CloseConnection ties the connection's life to the reader, so the caller must
                // dispose the reader or the database file stays open.
                var rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return rdr;
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                // On failure no reader exists to close the connection, so it is closed here before
                // the exception is passed on.
                conn.Close();
                throw;
            }
        }

        public static SQLiteDataReader ExecuteReader(string cmdText, long accountId, params SQLiteParameter[] p)
        {
            var cmd = new SQLiteCommand();
            var conn = GetSqLiteConnection(accountId);
            try
            {
                PrepareCommand(cmd, conn, cmdText, p);
                var rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                return rdr;
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                conn.Close();
                throw;
            }
        }

        /// <summary>
        /// Same reader pattern as above, against the system settings database.
        /// </summary>
        public static SQLiteDataReader ExecuteReader(string cmdText, params SQLiteParameter[] p)
        {
            var cmd = new SQLiteCommand();
            var conn = GetSqLiteConnection();
            try
            {
                PrepareCommand(cmd, conn, cmdText, p);
                var rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                return rdr;
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                conn.Close();
                throw ex;
            }
        }

        public static object ExecuteScalar(string cmdText, params SQLiteParameter[] p)
        {
            var cmd = new SQLiteCommand();
            using (var conn = GetSqLiteConnection())
            {
                PrepareCommand(cmd, conn, cmdText, p);
                // Returns the first column of the first row, or null when the query yields no
                // rows.
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Runs every statement of the list against the system settings database in one
        /// transaction, so either all of them take effect or none do.
        /// </summary>
        public static void ExecuteSqlTran(ArrayList sqlStringList)
        {
            using (var conn = GetSqLiteConnection())
            {
                conn.Open();
                var cmd = new SQLiteCommand();
                cmd.Connection = conn;

                var tx = conn.BeginTransaction();
                cmd.Transaction = tx;
                try
                {
                    for (int n = 0; n < sqlStringList.Count; n++)
                    {
                        // ToString is called on each entry, so a null entry throws
                        // NullReferenceException, which the SQLiteException handler does not
                        // catch.
                        var strsql = sqlStringList[n].ToString();
                        // Entries whose trimmed text is at most one character long, such as "" or
                        // ";", are skipped rather than executed.
                        if (strsql.Trim().Length > 1)
                        {
                            cmd.CommandText = strsql;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tx.Commit();
                }
                catch (SQLiteException ex)
                {
                    // Only SQLiteException is caught: after logging, the rollback undoes every
                    // statement of the batch and the exception is passed on to the caller; other
                    // exception types propagate.
                    DbHelper.DbRecordLog(ex);
                    tx.Rollback();  
                    throw;
                }
            }
        }

        public static void ExecuteSqlTran(string sqlString, long userId, params SQLiteParameter[] p)
        {
            using (var conn = GetSqLiteConnection(userId))
            {
                conn.Open();
                var cmd = new SQLiteCommand();
                cmd.Connection = conn;

                if (p != null)
                {
                    // Parameters are bound once, before the transaction starts, and apply to the
                    // single statement run below.
                    cmd.Parameters.AddRange(p);
                }

                var tx = conn.BeginTransaction();
                cmd.Transaction = tx;
                try
                {
                    cmd.CommandText = sqlString;
                    cmd.ExecuteNonQuery();
                    tx.Commit();
                }
                catch (SQLiteException ex)
                {
                    DbHelper.DbRecordLog(ex);
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Same batch behaviour as the first ArrayList overload, but against one account's
        /// database.
        /// </summary>
        public static void ExecuteSqlTran(ArrayList sqlStringList, long accountId)
        {
            using (var conn = GetSqLiteConnection(accountId))
            {
                conn.Open();
                var cmd = new SQLiteCommand();
                cmd.Connection = conn;

                var tx = conn.BeginTransaction();
                cmd.Transaction = tx;
                try
                {
                    for (int n = 0; n < sqlStringList.Count; n++)
                    {
                        var strsql = sqlStringList[n].ToString();
                        if (strsql.Trim().Length > 1)
                        {
                            cmd.CommandText = strsql;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tx.Commit();
                }
                catch (SQLiteException ex)
                {
                    DbHelper.DbRecordLog(ex);
                    tx.Rollback();
                    throw;
                }

            }
        }

        /// <summary>
        /// Runs each SqlPara with its own parameters against the system settings database in one
        /// transaction.
        /// </summary>
        public static void ExecuteSqlTran(List<SqlPara> listSql)
        {
            using (var conn = GetSqLiteConnection())
            {
                conn.Open();
                var cmd = new SQLiteCommand();
                cmd.Connection = conn;

                var tx = conn.BeginTransaction();
                cmd.Transaction = tx;
                try
                {
                    foreach (var sqlPara in listSql)
                    {
                        // Cleared for every item, so parameters from the previous statement never
                        // carry over to the next one.
                        cmd.Parameters.Clear();
                        var strsql = sqlPara.Sql;
                        // A null Sql throws NullReferenceException here, which escapes the
                        // SQLiteException handler without an explicit rollback.
                        if (strsql.Trim().Length > 1)
                        {
                            cmd.CommandText = strsql;
                            if (sqlPara.Parameters != null)
                            {
                                cmd.Parameters.AddRange(sqlPara.Parameters);
                            }
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tx.Commit();
                }
                catch (SQLiteException ex)
                {
                    DbHelper.DbRecordLog(ex);
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Same per-statement parameter handling as above, against one account's database.
        /// </summary>
        public static void ExecuteSqlTran(List<SqlPara> listSql, long userId)
        {
            using (var conn = GetSqLiteConnection(userId))
            {
                conn.Open();
                var cmd = new SQLiteCommand();
                cmd.Connection = conn;

                var tx = conn.BeginTransaction();
                cmd.Transaction = tx;
                try
                {
                    foreach (var sqlPara in listSql)
                    {
                        cmd.Parameters.Clear();
                        var strsql = sqlPara.Sql;
                        if (strsql.Trim().Length > 1)
                        {
                            cmd.CommandText = strsql;
                            if (sqlPara.Parameters != null)
                            {
                                cmd.Parameters.AddRange(sqlPara.Parameters);
                            }
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tx.Commit();
                }
                catch (SQLiteException ex)
                {
                    DbHelper.DbRecordLog(ex);
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Same per-statement parameter handling as above, against the task database chosen by
        /// taskId.
        /// </summary>
        public static void ExecuteSqlTran(List<SqlPara> listSql, long userId, int taskId)
        {
            using (var conn = GetSqLiteConnection(userId, taskId))
            {
                conn.Open();
                var cmd = new SQLiteCommand();
                cmd.Connection = conn;

                var tx = conn.BeginTransaction();
                cmd.Transaction = tx;
                try
                {
                    foreach (var sqlPara in listSql)
                    {
                        cmd.Parameters.Clear();
                        var strsql = sqlPara.Sql;
                        if (strsql.Trim().Length > 1)
                        {
                            cmd.CommandText = strsql;
                            if (sqlPara.Parameters != null)
                            {
                                cmd.Parameters.AddRange(sqlPara.Parameters);
                            }
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tx.Commit();
                }
                catch (SQLiteException ex)
                {
                    DbHelper.DbRecordLog(ex);
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// 备注：预处理程序
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="conn"></param>
        /// <param name="cmdText"></param>
        /// <param name="p"></param>
        private static void PrepareCommand(SQLiteCommand cmd, SQLiteConnection conn, string cmdText,
                                                 params SQLiteParameter[] p)
        {
            // Opens only when needed, so callers may pass a connection that is already open
            // without an error.
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Parameters.Clear();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            cmd.CommandType = CommandType.Text;
            // The timeout is in seconds, e.g. 30 seconds for each statement run through this
            // command.
            cmd.CommandTimeout = 30;
            if (p != null)
                cmd.Parameters.AddRange(p);
        }
    }

    /// <summary>
    /// Pairs one SQL statement with its own parameters, so a batch can carry different values for
    /// each row it writes.
    /// </summary>
    internal class SqlPara
    {
        public string Sql { get; set; }
        public SQLiteParameter[] Parameters { get; set; }
    }
}
