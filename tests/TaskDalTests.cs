/*
 * Exercises the ITaskDal task store for the fixed account 930001. It covers saving and listing
 * tasks, single-column and grouped updates, keywords, bid summaries and deletion. xUnit builds a
 * new class instance for each test, so the constructor clears every task of the account before
 * each one. NewTask saves a fully populated task and removes any leftover Task_{id} file for its
 * id. Stored finds a task by id through GetAllTasks. The keyword test seeds the material file
 * first, so words 1001 and 1002 exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.Autobid.Common.TaskModel;
using VALNOTRA.MaterialDataAccess;
using Xunit;

namespace VALNOTRA.AutoBid.Tests
{
    public class TaskDalTests
    {
        const long Account = 930001;
        readonly ITaskDal dal = DataAccessFactory.GetITaskDal();

        public TaskDalTests()
        {
            // Runs before every test; DelTask removes both the list entry and the per-task file,
            // as DeletedTaskLeavesListAndFile checks.
            foreach (var task in dal.GetAllTasks(Account)) dal.DelTask(task.Id, Account);
        }

        AutoBidTask NewTask()
        {
            // Sets fields from every group: device, speed, region, bids, strategy, forbid words
            // including a bracketed one, and schedule. The read-back asserts then compare
            // non-default values.
            var task = dal.SaveTask(new AutoBidTask
            {
                Name = "任务", AccountId = Account, BidDevice = BidDevice.PC, BidSpeed = BidSpeed.Slow,
                RegionParentApiId = 2000, LeftDesiredPosition = 2, LeftMaxBid = 9.5f, IsReview = true,
                StrategyOverlimitedPrice = StrategyOverlimitedPrice.Ignore, GroupBidType = GroupBidType.Avoid,
                ForbidKeywords = new[] { "a", "[b]" }, ScheduleStartTime = new DateTime(2030, 1, 2, 8, 30, 0),
                ScheduleEndTime = new DateTime(2030, 1, 2, 18, 0, 0), TaskScheduleType = TaskScheduleType.AssignTimeSlot
            });
            // If an earlier run used the same id, its Task_{id} file could still hold keywords or
            // summaries; deleting it makes the test start without that file.
            TestDb.Delete("BaiduTuiguangTaskDB", "Task_" + task.Id);
            return task;
        }

        AutoBidTask Stored(int id)
        {
            // Returns null after DelTask; SingleOrDefault throws if two tasks share the id.
            return dal.GetAllTasks(Account).SingleOrDefault(t => t.Id == id);
        }

        [Fact]
        public void TaskIsSavedAndListed()
        {
            var id = NewTask().Id;

            var read = Stored(id);
            Assert.Equal("任务", read.Name);
            Assert.Equal(BidDevice.PC, read.BidDevice);
            Assert.Equal(BidSpeed.Slow, read.BidSpeed);
            Assert.Equal(2000, read.RegionParentApiId);
            Assert.Equal(9.5f, read.LeftMaxBid);
            Assert.True(read.IsReview);
            Assert.Equal(StrategyOverlimitedPrice.Ignore, read.StrategyOverlimitedPrice);
            Assert.Equal(new[] { "a", "[b]" }, read.ForbidKeywords);
            Assert.Equal(new DateTime(2030, 1, 2, 8, 30, 0), read.ScheduleStartTime);

            // a task whose settings cannot be stored (it has no name) is not reported as saved
            Assert.Null(dal.SaveTask(new AutoBidTask { AccountId = Account }));
        }

        [Fact]
        public void BasePropertyIsUpdatedAndABadColumnRefused()
        {
            var id = NewTask().Id;

            // The column is named by a string; a real column such as LeftMaxBid is written with
            // the given value.
            dal.UpdateTaskBaseProperty(id, "LeftMaxBid", 4.5f);
            Assert.Equal(4.5f, Stored(id).LeftMaxBid);
            // A name that is not a plain column is refused with ArgumentException, and the
            // following assert shows that Name keeps its saved value.
            Assert.Throws<ArgumentException>(() => dal.UpdateTaskBaseProperty(id, "TaskName='x'--", 1));
            Assert.Equal("任务", Stored(id).Name);
        }

        [Fact]
        public void ForbidKeywordsScheduleAndGroupAreUpdated()
        {
            var task = NewTask();
            // The three flags are read back, in order, as IsForbidKeywordFilterEnabled,
            // IsShowForbidKeyword and IsShowForbidKeywordRank.
            dal.UpdateTaskForbidKeywords(task.Id, new[] { "c" }, true, false, true);
            task.IsAutoBidScheduleEnabled = true;
            task.CycleTimes = 7;
            task.ScheduleEndTime = new DateTime(2030, 2, 3, 20, 15, 0);
            task.TaskScheduleType = TaskScheduleType.AssignTimes;
            // The task object in memory still holds the forbid words a and [b]. The final read
            // expects c, so neither the schedule update nor the group update may write the forbid
            // keywords.
            dal.UpdateTaskAutoBidSchedule(task);
            task.IsGroupAutoBidEnabled = true;
            task.GroupBidType = GroupBidType.Follow;
            task.GroupDomain = new[] { "x.example", "y.example" };
            dal.UpdateTaskAutoBigGroup(task);

            var read = Stored(task.Id);
            Assert.Equal(new[] { "c" }, read.ForbidKeywords);
            Assert.True(read.IsForbidKeywordFilterEnabled);
            Assert.False(read.IsShowForbidKeyword);
            Assert.True(read.IsShowForbidKeywordRank);
            Assert.True(read.IsAutoBidScheduleEnabled);
            Assert.Equal(7, read.CycleTimes);
            Assert.Equal(new DateTime(2030, 2, 3, 20, 15, 0), read.ScheduleEndTime);
            Assert.Equal(TaskScheduleType.AssignTimes, read.TaskScheduleType);
            Assert.True(read.IsGroupAutoBidEnabled);
            Assert.Equal(GroupBidType.Follow, read.GroupBidType);
            Assert.Equal(new[] { "x.example", "y.example" }, read.GroupDomain);
        }

        [Fact]
        public void DeletedTaskLeavesListAndFile()
        {
            var id = NewTask().Id;
            // Saving a summary makes the Task_{id} file exist, which the next assert needs before
            // deletion is checked.
            dal.SaveAutoBidSummary(Account, id, new[] { new AutoBidSummary { StartTime = DateTime.Now, EndTime = DateTime.Now } });
            Assert.True(File.Exists(TestDb.PathOf("BaiduTuiguangTaskDB", "Task_" + id)));

            dal.DelTask(id, Account);

            Assert.Null(Stored(id));
            Assert.False(File.Exists(TestDb.PathOf("BaiduTuiguangTaskDB", "Task_" + id)));
        }

        [Fact]
        public void KeywordsAreAddedUpdatedAndReadBack()
        {
            var id = NewTask().Id;
            // Seeds plan 11 and unit 111 with words 1001 (bid 2.5) and 1002 (bid 1.2) in the
            // account's material file.
            TestDb.SeedMaterial(Account);
            // Wraps each material keyword and carries its price as PcOriginalPrice; 1001 was
            // seeded with bid 2.5, which gives the 2.5f asserted below.
            var words = DataAccessFactory.GetIMaterialDal().GetKeywordByCondition(Account, new List<long> { 1001, 1002 })
                .Select(w => new AutoBidKeyword { KeywordId = w.ID, Keyword = w, PcOriginalPrice = w.Price, ReplaceKeyword = "" }).ToList();
            dal.TaskAddKeyword(id, Account, words);

            var read = dal.GetTaskKeyword(id, Account).ToDictionary(w => w.KeywordId);
            Assert.Equal("鲜花速递", read[1001].Name);
            Assert.Equal(2.5f, read[1001].PcOriginalPrice);
            // A keyword added with no position set reads back with a PcCurrentPositionType of -1.
            Assert.Equal(-1, read[1001].PcCurrentPositionType);

            words[0].PcCurrentPositionType = 1;
            words[0].PcCurrentPosition = 3;
            words[0].PcAdDistribution = new[] { 5, 8 };
            // Only the first word, 1001, goes to UpdateKeywords, so 1002 keeps its added state
            // until its replacement word is set.
            dal.UpdateKeywords(Account, id, words.Take(1));
            dal.UpdateReplaceKeyword(Account, id, 1002, "北京医院");
            read = dal.GetTaskKeyword(id, Account).ToDictionary(w => w.KeywordId);
            Assert.Equal(3, read[1001].PcCurrentPosition);
            Assert.Equal(new[] { 5, 8 }, read[1001].PcAdDistribution);
            Assert.Equal("北京医院", read[1002].ReplaceKeyword);
            // After its replacement word is set, 1002 is expected to report IsHealthWord as true.
            Assert.True(read[1002].IsHealthWord);

            dal.DeleteKeywords(Account, id, new long[] { 1001 });
            // After 1001 is deleted, Single requires that exactly one keyword remains and that it
            // is 1002.
            Assert.Equal(1002, dal.GetTaskKeyword(id, Account).Single().KeywordId);
        }

        [Fact]
        public void SummaryIsSavedAndRead()
        {
            var id = NewTask().Id;
            var start = new DateTime(2030, 1, 2, 8, 30, 0);
            dal.SaveAutoBidSummary(Account, id, new[]
            {
                new AutoBidSummary { StartTime = start, EndTime = start.AddMinutes(5), WordTotalCount = 4, UpTotalPrice = 1.5f,
                    OriginalTotalPrice = 10f, CurrentTotalPrice = 11.5f, UpPositionCount = 2, SamePriceCount = 1 }
            });

            // Single requires exactly one summary for this task id.
            var read = dal.GetTaskAutoBidSummary(Account, id).Single();
            Assert.Equal(start.AddMinutes(5), read.EndTime);
            Assert.Equal(4, read.WordTotalCount);
            Assert.Equal(11.5f, read.CurrentTotalPrice);
            Assert.Equal(2, read.UpPositionCount);
            Assert.Equal(1, read.SamePriceCount);
        }
    }
}
