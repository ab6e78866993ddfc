/*
 * Brings SQLite database schemas up to the version DBUpgradeHelper holds as current, one numbered
 * step at a time. Each upgrade method reads the stored version through the given command and
 * returns at once when it already matches. Otherwise it runs the column additions for each step
 * from the stored version onward, then stamps the current version. Both working methods share one
 * lock and record their progress in static fields on DBUpgradeHelper.
 */
using System.Data.SQLite;
using VALNOTRA.Autobid.Common;

namespace VALNOTRA.MaterialDataAccess
{
    public static class DBUpgrader
    {
        /// <summary>
        /// Shared by both upgrade methods, so only one upgrade runs at a time and the static
        /// version fields on DBUpgradeHelper are not written from two threads at once.
        /// </summary>
        private static readonly object ObjectLocak = new object();

        public static void MaterialDbUpdUpgrade(SQLiteCommand command)
        {
            lock (ObjectLocak)
            {
                DBUpgradeHelper.MaterialDbOldVersion = DBUpgradeHelper.GetVersion(command);
                if (DBUpgradeHelper.MaterialDbOldVersion == DBUpgradeHelper.MaterialDbCurrentVersion)
                {
                    return;
                }

                if (DBUpgradeHelper.MaterialDbOldVersion == 2)
                {
                    DBUpgradeHelper.AddColumn(command, new ColumnInfo("tblBaiduTuiguangPlan", "ctest", "text"));
                    DBUpgradeHelper.MaterialDbOldVersion++;
                }

                DBUpgradeHelper.SetVersion(command, DBUpgradeHelper.MaterialDbCurrentVersion);
            }
        }

        public static void SystemDataDbUpdUpgrade(SQLiteCommand command)
        {
            lock (ObjectLocak)
            {
                DBUpgradeHelper.SystemDbOldVersion = DBUpgradeHelper.GetVersion(command);
                if (DBUpgradeHelper.SystemDbOldVersion == DBUpgradeHelper.SystemDataDbCurrentionVersion)
                {
                    return;
                }

                // Steps run in order because each block raises the version by one before the next
                // check. A database at version 1 runs all three blocks (1→2, 2→3, 3→4); one at
                // version 3 runs only the last.
                if (DBUpgradeHelper.SystemDbOldVersion == 1)
                {
                    DBUpgradeHelper.AddColumn(command, new ColumnInfo("tblTaskConfig", "TaskScheduleType", "int"));
                    DBUpgradeHelper.SystemDbOldVersion++;
                }

                if (DBUpgradeHelper.SystemDbOldVersion == 2)
                {
                    DBUpgradeHelper.AddColumn(command, new ColumnInfo("tblBaiduTuiguangAccount", "Mobile", "text"));
                    DBUpgradeHelper.AddColumn(command, new ColumnInfo("tblTaskConfig", "AreaChildId", "INT"));
                    DBUpgradeHelper.SystemDbOldVersion++;
                }

                if (DBUpgradeHelper.SystemDbOldVersion == 3)
                {
                    DBUpgradeHelper.AddColumn(command, new ColumnInfo("tblBaiduTuiguangAccount", "TotalCost", "float"));
                    DBUpgradeHelper.SystemDbOldVersion++;
                }

                // Runs after whichever steps applied and writes the current version, so the next
                // call returns early.
                DBUpgradeHelper.SetVersion(command, DBUpgradeHelper.SystemDataDbCurrentionVersion);
            }
        }

        public static void TaskDbUpdUpgrade(SQLiteCommand command)
        {
        }

        public static void TaskLogDbUpgrade(SQLiteCommand command)
        {
        }
    }
}
