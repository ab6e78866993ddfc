/*
 * Saves two bid logs for task and account 940001 through ITaskLogDal and checks the rows in the
 * Log_940001 file with raw queries. The file is deleted first, so earlier runs leave no rows
 * behind.
 */
using System;
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.MaterialDataAccess;
using Xunit;

namespace VALNOTRA.AutoBid.Tests
{
    public class TaskLogDalTests
    {
        [Fact]
        public void BidLogsAreWrittenToTheTaskLog()
        {
            TestDb.Delete("BaiduTuiguangTaskDB", "Log_940001");
            DataAccessFactory.GetITaskLogDal().SaveAutoBidLog(940001, 940001, new[]
            {
                new AutoBidLog { KeywordId = 1001, Status = 2, Price = 2.5f, NewBid = 3f, CurrentPosition = 4, TargetPosition = 2, CreateDateTime = DateTime.Now },
                new AutoBidLog { KeywordId = 1001, Status = 4, Price = 3f, NewBid = 3f, CurrentPosition = 2, TargetPosition = 2, CreateDateTime = DateTime.Now, PositionType = 1 }
            });

            // count(*) comes back from SQLite as a 64-bit integer, so it is compared with 2L.
            Assert.Equal(2L, TestDb.Scalar("BaiduTuiguangTaskDB", "Log_940001", "select count(*) from tblBidLog where TaskId=940001 and KeywordId=1001"));
            // The first log sets no PositionType, yet the query finds it under -1, so an unset
            // position type is stored as -1.
            Assert.Equal(4L, Convert.ToInt64(TestDb.Scalar("BaiduTuiguangTaskDB", "Log_940001", "select CurrentPosition from tblBidLog where PositionType=-1")));
            // NewBid comes back as a double, so it is compared with 3.0 and not with 3f.
            Assert.Equal(3.0, TestDb.Scalar("BaiduTuiguangTaskDB", "Log_940001", "select NewBid from tblBidLog where Status=4"));
        }
    }
}
