using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using VALNOTRA.Ajax.Supplier;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Autobid.Common.Common;
using VALNOTRA.Autobid.Common.Cookie;
using VALNOTRA.Autobid.Common.KeywordModel;
using VALNOTRA.Autobid.Common.TaskModel;
using VALNOTRA.AutoBid.Engine;
using VALNOTRA.Common;
using VALNOTRA.MaterialDataAccess;
using Xunit;

namespace VALNOTRA.AutoBid.Tests
{
    /// <summary>
    /// Auto-bid tasks through AutoBidPool against the stand-in, as a front end runs them: the words of plan 1001
    /// ("本地" region, so ranks come from the result page), left position 2, ceiling 5. The stand-in's bids are put
    /// back afterwards, since other tests of the collection read its first state.
    /// </summary>
    [Collection(StandInCollection.Name)]
    public class AutoBidPoolTests
    {
        // the competitor bid an own ad must beat for left position 2 (stubs/account.json); tie goes to the competitor
        private static readonly Dictionary<long, float> BidToBeat = new Dictionary<long, float> { { 3001, 4.0f }, { 3002, 2.6f }, { 3003, 5.5f }, { 3004, 1.0f } };
        /// <summary>
        /// Used as LeftMaxBid: with the bids above, only 3003 (5.5) cannot beat its competitor
        /// without going over 5, so it must fail and the other three must succeed.
        /// </summary>
        private const float Ceiling = 5f;

        private readonly IAjaxService ajax = AjaxServiceFactory.GetIAjaxService();

        [Fact]
        public void TaskCompletesWithEveryKeywordAtItsTargetWhereTheCeilingAllows()
        {
            var task = Task(950001);
            var completed = new ManualResetEvent(false);
            // The pool's events are static, so the handler ignores other tasks; it ends the task
            // itself before signalling, since the check must leave the task finished.
            AutoBidPool.PlanCompletedEvent onCompleted = t => { if (t.Id == task.Id) { t.EndAutoBid(); completed.Set(); } };
            // The old value is kept so that the finally block can restore it for the other tests.
            int priceEffectTime = CommonConfigManager.CommonConfig.PriceEffectTime;
            CommonConfigManager.CommonConfig.PriceEffectTime = 1;   // the stand-in shows a new bid at once
            AutoBidPool.PlanCompleted += onCompleted;
            try
            {
                Run(task, words =>
                {
                    bool done = completed.WaitOne(TimeSpan.FromSeconds(120));
                    // On a timeout the task is quit before the assert throws, so that it does not
                    // keep bidding during later tests.
                    if (!done) AutoBidPool.QuitBid(task);
                    Assert.True(done, "the task did not complete");
                    Dictionary<long, float> bids = StandInBids();
                    Assert.Equal(4, task.Summary.WordTotalCount);
                    foreach (AutoBidKeyword w in words)
                    {
                        Assert.True(bids[w.KeywordId] <= Ceiling, w.Name + " bid over the ceiling");
                        Assert.Equal(bids[w.KeywordId], w.Keyword.Price, 2);
                        if (BidToBeat[w.KeywordId] < Ceiling)
                        {
                            Assert.Equal(AutoBidKeywordStatus.Succeeded, w.BidData.Status);
                            // The task's own view of the rank and the rank read from the result
                            // page must both be at or above the target.
                            Assert.InRange(w.PcCurrentPosition, 1, 2);
                            Assert.InRange(LeftRankOnPage(w.Name), 1, 2);
                        }
                        else
                        {
                            Assert.Equal(AutoBidKeywordStatus.Failed, w.BidData.Status);
                            // The competitor's bid is above the ceiling, so the task must report
                            // the limit as the reason it failed.
                            Assert.Equal(DetailInfo.OverTheLimited, w.BidData.DetailInfoCode);
                        }
                    }
                });
            }
            finally
            {
                AutoBidPool.PlanCompleted -= onCompleted;
                CommonConfigManager.CommonConfig.PriceEffectTime = priceEffectTime;
            }
        }

        [Fact]
        public void QuitBidCancelsARunningTask()
        {
            var task = Task(950002);
            var changed = new ManualResetEvent(false);
            int canceled = 0, completed = 0;
            AutoBidPool.WordChangedEvent onChanged = (t, w) => { if (t.Id == task.Id) changed.Set(); };
            AutoBidPool.PlanCaneledEvent onCanceled = t => { if (t.Id == task.Id) Interlocked.Increment(ref canceled); };
            AutoBidPool.PlanCompletedEvent onCompleted = t => { if (t.Id == task.Id) Interlocked.Increment(ref completed); };
            AutoBidPool.WordChanged += onChanged;
            AutoBidPool.PlanCaneled += onCanceled;
            AutoBidPool.PlanCompleted += onCompleted;
            try
            {
                Run(task, words =>
                {
                    // with the default 20 s for a price to take effect, the task is still running after its first ranks
                    bool started = changed.WaitOne(TimeSpan.FromSeconds(30));
                    AutoBidPool.QuitBid(task);
                    Assert.True(started, "the task did not start");

                    // The cancel event has fired exactly once by the time QuitBid returns.
                    Assert.Equal(1, canceled);
                    Assert.False(AutoBidPool.TaskPool.ContainsKey(task.Id));
                    Assert.All(words, w => Assert.Contains(w.BidData.Status, new[] { AutoBidKeywordStatus.Succeeded, AutoBidKeywordStatus.Failed }));
                    // The wait gives a late completion time to fire; a quit task must never report
                    // completion.
                    Thread.Sleep(3000);
                    Assert.Equal(0, completed);
                });
            }
            finally
            {
                AutoBidPool.WordChanged -= onChanged;
                AutoBidPool.PlanCaneled -= onCanceled;
                AutoBidPool.PlanCompleted -= onCompleted;
            }
        }

        [Fact]
        public void TaskWhoseBidLoopFailsLetsGoOfItsCrawlerShare()
        {
            var task = Task(950003);
            VALNOTRARegion region = VALNOTRARegion.CurrentRegion;
            // MaxThread is read before the run so that the test can see the failed task give back
            // its share of crawler threads.
            int before = CrawlerEquilibrium.MaxThread;
            VALNOTRARegion.CurrentRegion = null;   // the host has not set this machine's region: the bid loop throws
            try
            {
                Run(task, words =>
                {
                    // Some word must be running first; otherwise the share would match only
                    // because the task was never counted.
                    Assert.True(StandInFixture.WaitFor(() => words.Any(w => w.BidData.Running)), "the task did not start");
                    bool released = StandInFixture.WaitFor(() => CrawlerEquilibrium.MaxThread == before);
                    // The region is restored before the task is quit, and again in the finally
                    // block in case Run throws before the check.
                    VALNOTRARegion.CurrentRegion = region;
                    AutoBidPool.QuitBid(task);
                    Assert.True(released, "the failed task still counts as running");
                });
            }
            finally
            {
                VALNOTRARegion.CurrentRegion = region;
            }
        }

        private static AutoBidTask Task(int id)
        {
            // Only the id changes between tests, so each test's events and pool entry can be told
            // apart.
            return new AutoBidTask
            {
                Id = id, Name = "pool test " + id, AccountId = StandInFixture.UserId, BidSpeed = BidSpeed.Fast, BidDevice = BidDevice.PC,
                RegionParentApiId = 0, LeftDesiredPosition = 2, LeftMaxBid = Ceiling,
                StrategyOverlimitedPrice = StrategyOverlimitedPrice.CeilingPrice, StrategyReachedPosition = StrategyReachedPosition.NoSkip
            };
        }

        /// <summary>Logs in, stores plan 1001's material, starts the task on its words, checks (which must end the task), then puts the stand-in's bids back.</summary>
        private void Run(AutoBidTask task, Action<List<AutoBidKeyword>> check)
        {
            // No region targets are given, and the domain is the one LeftRankOnPage looks for on
            // the result page.
            var account = new VALNOTRAAccountData
            {
                ID = StandInFixture.UserId, Name = StandInFixture.UserName, Password = StandInFixture.Password, Token = "", Mobile = "",
                AccountType = AccountType.Normal, AccountDomains = new[] { StandInFixture.Domain }, RegionTarget = new int[0]
            };
            // The bids are taken before any bidding, so the finally block can upload exactly these
            // back.
            Dictionary<long, float> before = StandInBids();
            CookieManager.AddAccount(account);
            try
            {
                // The test waits until CookieManager has logged the account in and holds a cookie,
                // before the pool needs one.
                Assert.True(StandInFixture.WaitFor(() => !string.IsNullOrEmpty(CookieManager.GetCookie(account.ID).Cookie)));
                var plans = new List<PlanEntity>();
                var units = new List<UnitEntity>();
                var keywords = new List<KeywordEntity>();
                this.ajax.DownloadBaiduTuiguangMaterial(account.ID, StandInFixture.Cookie, 1001, PerformanceTimeRange.All, ref plans, ref units, ref keywords);
                ISyncMaterialDal sync = DataAccessFactory.GetISyncMaterialDal();
                // Old plans of the account are deleted first, so the stored material is only this
                // download of plan 1001.
                sync.DelAllPlan(account.ID);
                sync.SavePlan(account.ID, plans);
                sync.SaveUnit(account.ID, 1001, units);
                sync.SaveKeywords(account.ID, keywords);
                // The words are read back from the store rather than from the download, so each
                // carries the stored keyword the pool works on.
                List<AutoBidKeyword> words = DataAccessFactory.GetIMaterialDal().GetKeywordByCondition(account.ID, new List<long> { 1001 }, null)
                    .Select(w => new AutoBidKeyword { TaskId = task.Id, KeywordId = w.ID, Keyword = w }).ToList();
                Assert.Equal(4, words.Count);

                // The task is started on its words before the pool gets them.
                task.StartAutoBid(words);
                AutoBidPool.Start(task, words, account);
                check(words);
            }
            finally
            {
                CookieManager.RemoveAccount(account);
                IDictionary<long, string> errors;
                // Upload errors are ignored here, so a failed restore does not hide the test's own
                // result.
                this.ajax.UploadPrice(StandInFixture.Cookie, before, out errors);
            }
        }

        private Dictionary<long, float> StandInBids()
        {
            List<PlanEntity> plans = null;
            var units = new List<UnitEntity>();
            var keywords = new List<KeywordEntity>();
            this.ajax.DownloadBaiduTuiguangMaterial(StandInFixture.UserId, StandInFixture.Cookie, 1001, PerformanceTimeRange.All, ref plans, ref units, ref keywords);
            // Bid arrives as a string, so it is parsed with the invariant culture to read the
            // decimal point the same way on every machine.
            return keywords.ToDictionary(k => k.KeywordId, k => float.Parse(k.Bid, CultureInfo.InvariantCulture));
        }

        /// <summary>The own ad's rank in the main column of the stand-in's result page (0 when not there).</summary>
        private static int LeftRankOnPage(string keyword)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                string page = client.DownloadString(StandInFixture.Prefix + "s?area=0&device=pc&wd=" + Uri.EscapeDataString(keyword));
                // The attributes must appear in exactly this order, and the domain is escaped so
                // that its dots match only dots.
                Match own = Regex.Match(page, "data-position=\"1\" data-rank=\"(\\d+)\" data-url=\"" + Regex.Escape(StandInFixture.Domain) + "\"");
                return own.Success ? int.Parse(own.Groups[1].Value) : 0;
            }
        }
    }
}
