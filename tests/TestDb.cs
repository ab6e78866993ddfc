/*
 * PathOf builds a path from the local application data folder plus an App.config folder setting.
 * Delete and Scalar work on that path. SeedMaterial writes a fixed plan, unit and keyword set
 * through ISyncMaterialDal.
 */
using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using VALNOTRA.Ajax.Supplier;
using VALNOTRA.MaterialDataAccess;

namespace VALNOTRA.AutoBid.Tests
{
    /// <summary>Paths of the SQLite files the library keeps, a raw query on them, and a seeded account.</summary>
    static class TestDb
    {
        public static string PathOf(string setting, string file)
        {
            // The setting is joined by plain concatenation, so its value must carry its own
            // leading separator; Path.Combine then adds only the file name.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                + ConfigurationManager.AppSettings[setting], file);
        }

        public static void Delete(string setting, string file)
        {
            // File.Delete does not throw for a missing file, but it does throw when the folder is
            // missing; checking Exists first avoids that.
            if (File.Exists(PathOf(setting, file))) File.Delete(PathOf(setting, file));
        }

        public static object Scalar(string setting, string file, string sql)
        {
            // By default SQLite creates a missing database file when the connection opens, so a
            // query on a file that was never written fails on the missing table.
            using (var c = new SQLiteConnection("Data Source=" + PathOf(setting, file)))
            {
                c.Open();
                // ExecuteScalar returns the first column of the first row, or null when no row
                // matches, typed as SQLite stored it.
                using (var cmd = new SQLiteCommand(sql, c)) return cmd.ExecuteScalar();
            }
        }

        /// <summary>Fresh account file: plan 11 (mobile factor 1.5) with unit 111 and words 1001, 1002;
        /// plan 12 with unit 121 and words 1003, 1004.</summary>
        public static void SeedMaterial(long accountId)
        {
            // Removes the account's material file first, so only the words below exist afterwards.
            Delete("BaiduTuiguangMaterialDB", "Account_" + accountId);
            var sync = DataAccessFactory.GetISyncMaterialDal();
            sync.SavePlan(accountId, new[]
            {
                new PlanEntity { PlanId = 11, PlanName = "鲜花计划", Status = 21, MPriceFactor = "1.5", Region = "1" },
                new PlanEntity { PlanId = 12, PlanName = "礼品计划", Status = 23 }
            });
            sync.SaveUnit(accountId, 11, new[] { new UnitEntity { Id = 111, Name = "鲜花单元", Status = 31, Bid = "1" } });
            sync.SaveUnit(accountId, 12, new[] { new UnitEntity { Id = 121, Name = "礼品单元", Status = 32, Bid = "1" } });
            sync.SaveKeywords(accountId, new[]
            {
                Word(1001, "鲜花速递", 11, 111, "2.5"), Word(1002, "玫瑰花束", 11, 111, "1.2"),
                Word(1003, "红玫瑰礼品", 12, 121, "3"), Word(1004, "Gift Box", 12, 121, "0.8")
            });
        }

        /// <summary>
        /// Plan and unit names follow the plan id: 11 gets the first plan's names, and any other id
        /// gets the second plan's names.
        /// </summary>
        static KeywordEntity Word(long id, string name, long plan, long unit, string bid)
        {
            return new KeywordEntity
            {
                KeywordId = id, KeywordName = name, PlanId = plan, UnitId = unit, Bid = bid, Status = 41,
                MatchType = 3, PcQScore = 4, MQScore = 2, PlanName = plan == 11 ? "鲜花计划" : "礼品计划",
                UnitName = plan == 11 ? "鲜花单元" : "礼品单元", Show = 10, Click = 2
            };
        }
    }
}
