using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Text;
namespace VALNOTRA.MaterialDataAccess
{
	internal class DBUpgradeHelper
	{
		/// <summary>
		/// The old-version fields are public static, are not assigned in this class, and start at
		/// zero.
		/// </summary>
		public static int MaterialDbOldVersion;
		public static int TaskDbOldVersion;
		public static int SystemDbOldVersion;
		public static int TaskLogOldVersion;
		/// <summary>
		/// Target schema versions written into a file after its create script runs; the log helper
		/// stamps TaskLogCurrentVersion onto every new log file.
		/// </summary>
		public static int MaterialDbCurrentVersion = 3;
		public static int TaskDbCurrentVersion = 2;
		public static int SystemDataDbCurrentionVersion = 4;
		public static int TaskLogCurrentVersion = 2;
		private static readonly object ObjectLocak = new object();
		/// <summary>
		/// Returns user_version, an integer SQLite keeps in the file header; it is 0 for a file
		/// that was never stamped.
		/// </summary>
		internal static int GetVersion(SQLiteCommand command)
		{
			int result;
			lock (ObjectLocak)
			{
				command.CommandText = "pragma user_version";
				result = Convert.ToInt32(command.ExecuteScalar());
			}
			return result;
		}
		internal static void SetVersion(SQLiteCommand command, int newVersion)
		{
			lock (ObjectLocak)
			{
				command.CommandText = string.Format("pragma user_version={0}", newVersion);
				command.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Deletes Task_{taskId} and Log_{taskId} from the task folder. That folder is the local
		/// application-data path with the configured folder setting appended by plain
		/// concatenation, so the setting must carry its own leading separator. Both deletes run
		/// only when the Task file exists; a lone log file is left in place.
		/// </summary>
		internal static void DelTaskDbFile(int taskId)
		{
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + ConfigurationManager.AppSettings["BaiduTuiguangTaskDB"];
			string taskFileName = "Task_" + taskId;
			string logFileName = "Log_" + taskId;
			string taskFilePath = Path.Combine(folderPath, taskFileName);
			string logFilePath = Path.Combine(folderPath, logFileName);
			if (File.Exists(taskFilePath))
			{
				try
				{
					File.Delete(taskFilePath);
					File.Delete(logFilePath);
				}
				catch (Exception)
				{
					throw;
				}
			}
		}
		public static void AddColumn(SQLiteCommand command, ColumnInfo column)
		{
			if (column != null)
			{
				bool columnExists = false;
				command.CommandText = string.Format("pragma table_info({0})", column.TableName);
				using (SQLiteDataReader reader = command.ExecuteReader())
				{
					int ordinal = reader.GetOrdinal("name");
					while (reader.Read())
					{
						if (!reader.IsDBNull(ordinal))
						{
							string existingColumnName = reader.GetString(ordinal);
							// SQLite column names are case-insensitive, so "price" matches an
							// existing "Price" and no duplicate column is attempted.
							if (string.Compare(existingColumnName, column.ColumnName, StringComparison.OrdinalIgnoreCase) == 0)
							{
								columnExists = true;
								break;
							}
						}
					}
				}
				// The reader's using block has already closed the reader, so the same command can
				// now be reused for the ALTER.
				if (!columnExists)
				{
					command.CommandText = string.Format("alter table {0} add column {1} {2};", column.TableName, column.ColumnName, column.ColumnType);
					command.ExecuteNonQuery();
				}
			}
		}
		/// <summary>
		/// Script for a per-account data database holding account, plan, unit, keyword and
		/// monitor-folder tables. Every statement is guarded by IF NOT EXISTS, so running the
		/// script on an existing file creates only what is missing.
		/// </summary>
		public static string GetSqlForAccountData()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("CREATE TABLE IF NOT EXISTS tblBaiduTuiguangAccount(LastUpdateTime integer not null,Id bigint primary key not null,Budget decimal(18,6),RegionTarget text,Quota int,RQuota int,Balance decimal(18,6),Cost decimal(18,6),Payment decimal(18,6),OpenDomains text,Type integer not null,BudgetType int,BudgetOfflineTime text,WeeklyBudget text,RegDomain text);");
			stringBuilder.Append("CREATE TABLE IF NOT EXISTS tblBaiduTuiguangPlan(LastUpdateTime integer not null,Id bigint primary key not null,Status int not null,Pause int not null,Name text,Budget float,RegionTarget text,Schedule text,ShowProb int,DeviceType int,MPriceFactor float);");
			stringBuilder.Append("CREATE TABLE IF NOT EXISTS tblBaiduTuiguangUnit(LastUpdateTime integer not null,Id bigint primary key not null,PlanId bigint not null,Status int not null,Pause int not null,Name text,UnitPrice float);");
			stringBuilder.Append("CREATE TABLE IF NOT EXISTS tblBaiduTuiguangKeyword(LastUpdateTime integer not null,Id bigint primary key not null,UnitId bigint not null,PlanId bigint not null,Status int not null,Pause int not null,Keyword text,MatchType int,Price float,IsExact bit,LinkUrl text,MobileLinkUrl text,PcQScore int,MQScore int,PlanName text,UnitName text, Show int, Click int, Cost double,Conversion int, AvgPrice double);");
			stringBuilder.Append("CREATE TABLE if NOT EXISTS tblMonitorFolder (AccountId bigint,Id bigint,Name text,KeywordIds text);");
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Script for the system database. The trigger removes a task's mapping and config rows
		/// when its tblTask row is deleted, so deleting task 7 clears every row with TaskId 7. Task
		/// mappings and group-bidding rows use two-column keys, so an account appears at most once
		/// per task.
		/// </summary>
		public static string GetSqlForSystemData()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("CREATE TABLE IF NOT EXISTS tblBaiduTuiguangAccount(LastUpdateTime integer not null,Id bigint primary key not null,ParentId bigint not null,UserName text not null,Password text not null,Token text not null,Question text,Answer text,Mobile text,AccountType int not null,AccountDomains text NOT NULL DEFAULT (''),RegionTarget text,TotalCost float NOT NULL DEFAULT (0) ,UserSettingDomain text NOT NULL DEFAULT (''),IsSpecifiedDomains bit not null default (0));");
			stringBuilder.Append("CREATE TABLE IF NOT EXISTS tblTask (Id INTEGER NOT NULL PRIMARY KEY autoincrement,CreatedAt INTEGER NOT NULL);");
			stringBuilder.Append("CREATE TABLE if NOT EXISTS tblTaskMapping(TaskId INTEGER NOT NULL,AccountId INTEGER NOT NULL,CONSTRAINT [] PRIMARY KEY (TaskId ASC, AccountId ASC));");
			stringBuilder.Append("CREATE TABLE IF NOT EXISTS tblTaskConfig (TaskId INTEGER NOT NULL PRIMARY KEY,TaskName TEXT NOT NULL,BidSpeed INT,AreaId INT,AreaChildId INT,BidDevice INT,LeftDesiredPosition INT,LeftMaxBid float,TopDesiredPosition INT,TopMaxBid float,RightDesiredPosition INT,RightMaxBid float,StrategyOverlimitedPrice INT,StrategyReachedPosition INT,IsReview bit,IsForbidKeywordFilterEnabled bit,IsShowForbidKeyword bit,IsShowForbidKeywordRank bit,ForbidKeywords TEXT,IsAutoBidScheduleEnabled bit,IsStopAccountException bit not null default (0),IntervalTime INT,CycleTimes INT,ScheduleStartTime INT,ScheduleEndTime INT,TaskScheduleType INT,IsMinPriceEnable bit not null default (0),MinPrice float,IsAssignPrecisionEnable bit not null default (0), AssignedPrecision float,IsGroupAutoBidEnabled bit not null default(0),GroupBidType int not null default(1),GroupDomain TEXT);");
			stringBuilder.Append("CREATE TRIGGER if not exists TaskDeleted AFTER DELETE ON tblTask BEGIN delete from tblTaskMapping where TaskId=old.Id;delete from tblTaskConfig where TaskId=old.Id;END;");
			stringBuilder.Append("CREATE TABLE if NOT EXISTS tblGroupBidding([AccountId] BIGINT NOT NULL,[TaskId] BIGINT NOT NULL,[IsEnabled] NOT NULL DEFAULT (0),[Domains],[MainAccount] TEXT NOT NULL DEFAULT (' '),[ChildAccount] TEXT NOT NULL DEFAULT (' '),[CreatedAt] INTEGER NOT NULL,primary key(AccountId,TaskId));");
			stringBuilder.Append("CREATE TABLE if NOT EXISTS tblSystemConfig(ConfigType int NOT NULL PRIMARY KEY,ConfigValue Text NOT NULL);");
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Script for a per-task database: keyword bid state keyed by task and keyword, one
		/// run-schedule row per task, and per-run summary rows. Position-type columns default to
		/// -1.
		/// </summary>
		public static string GetSqlForTask()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("CREATE TABLE IF NOT EXISTS tblKeyword (TaskId INTEGER NOT NULL,AccountId INTEGER NOT NULL,KeywordId INTEGER NOT NULL,ReplaceKeyword TEXT ,CurrentBid float NOT NULL DEFAULT 0,OriginalBid float NOT NULL DEFAULT 0,PcPositionType INT NOT NULL DEFAULT (-1),PcOriginalPositionType INT NOT NULL DEFAULT (-1),PcCurrentPosition INT,PcOriginalPosition INT,MobliePositionType INT not null default (-1),MoblieOriginalPositionType INT not null default (-1),MoblieOriginalPosition INT,MoblieCurrentPosition INT,PcCompetitorDomain TEXT,MobileCompetitorDomain TEXT,HistoricalBest INT NOT NULL DEFAULT 0,Status INT NOT NULL,ErrorCode INT NOT NULL DEFAULT 0,ErrorMessage TEXT,PcAdDistribution TEXT,MobiAdDistribution TEXT, LastUpdateTime integer, CONSTRAINT sqlite_autoindex_tblKeyword_1 PRIMARY KEY(TaskId,KeywordId));");
			stringBuilder.Append("CREATE TABLE IF NOT EXISTS tblTaskRun (TaskId INTEGER NOT NULL PRIMARY KEY,LastUpdatedAt INTEGER NOT NULL,LastRunBegin INTEGER NOT NULL,LastRunEnd INTEGER NOT NULL,NextRunAt INTEGER NOT NULL,AutoRunTime TEXT NOT NULL DEFAULT (' '),TimesToRun INT NOT NULL DEFAULT 0,TimesAlreadyRun INT NOT NULL DEFAULT 0,TaskStatus INT NOT NULL,RunStatus INT NOT NULL);");
			stringBuilder.Append("CREATE TABLE IF NOT EXISTS tblAutoBidSummary(TaskId INTEGER NOT NULL,StartTime INTEGER NOT NULL,EndTime INTEGER,WordTotalCount INT NOT NULL,UpTotalPrice float NOT NULL,DownTotalPrice float NOT NULL,ChangedTotalPrice float NOT NULL,OriginalTotalPrice float NOT NULL,UpPositionCount INT NOT NULL,DownPositionCount INT NOT NULL,SamePositionCount INT NOT NULL,UpPriceCount INT NOT NULL,DownPriceCount INT NOT NULL,SamePriceCount INT NOT NULL,CurrentTotalPrice float NOT NULL ,AddTime INTEGER NOT NULL );");
			return stringBuilder.ToString();
		}
		/// <summary>
		/// The bid-log table has no primary key, so every logged bid is a new row, even repeats for
		/// the same keyword.
		/// </summary>
		public static string GetSqlForLog()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("CREATE TABLE IF NOT EXISTS tblBidLog(TaskId INTEGER NOT NULL,KeywordId INTEGER NOT NULL,Status INTEGER,Price float  NOT NULL DEFAULT 0,NewBid float  NOT NULL DEFAULT 0,PositionType  INT NOT NULL DEFAULT (-1),CurrentPosition  INT NOT NULL DEFAULT (-1),TargetPosition INT NOT NULL DEFAULT (-1),CreateDateTime integer ); ");
			return stringBuilder.ToString();
		}
	}
}
