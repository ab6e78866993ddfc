using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using VALNOTRA.Ajax.Supplier;
using VALNOTRA.Ajax.Supplier.AjaxComm;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Common;
using VALNOTRA.CrawlerComm;
using Xunit;

namespace VALNOTRA.AutoBid.Tests
{
    /// <summary>IAjaxService against the stand-in's Fengchao endpoint (account in stubs/account.json).</summary>
    [Collection(StandInCollection.Name)]
    public class AjaxServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own service from the
        /// factory, while the cookie and user id stay the fixture's constants.
        /// </summary>
        private const string Cookie = StandInFixture.Cookie;
        private const long UserId = StandInFixture.UserId;
        private readonly IAjaxService service = AjaxServiceFactory.GetIAjaxService();

        [Fact]
        public void GetAllPlansAndPlanStatus()
        {
            List<PlanEntity> plans = this.service.GetAllPlans(UserId, Cookie, PerformanceTimeRange.All);

            Assert.Equal(new[] { "北京上海-鲜花", "全国-移动" }, plans.Select(p => p.PlanName));
            Assert.All(plans, p => Assert.Equal((int)PlanStatus.Normal, p.Status));
            Assert.Equal(new[] { 0, 2 }, plans.Select(p => p.DeviceType));   // all devices; mobile only
            Assert.Equal("1,2", plans[0].Region);

            // Ids 1001 and 1002 are the two plans listed above, in the same order.
            IDictionary<long, int> status = this.service.GetPlanStatus(Cookie, new List<long> { 1001, 1002 });
            Assert.Equal((int)PlanStatus.Normal, status[1001]);
            Assert.Equal((int)PlanStatus.Normal, status[1002]);
        }

        [Fact]
        public void DownloadMaterialOfOnePlan()
        {
            // plans goes in as null and is assigned by the call, while units and keywords go in as
            // empty lists and come back filled.
            List<PlanEntity> plans = null;
            List<UnitEntity> units = new List<UnitEntity>();
            List<KeywordEntity> keywords = new List<KeywordEntity>();

            this.service.DownloadBaiduTuiguangMaterial(UserId, Cookie, 1001, PerformanceTimeRange.Last7Day, ref plans, ref units, ref keywords);

            Assert.Equal(1001, plans.Single().PlanId);
            Assert.Equal(new long[] { 2001, 2002 }, units.Select(u => u.Id));
            // Only the keywords of plan 1001 come back, ordered by id and across both of its
            // units; keyword 3005 in the second folder below belongs to neither unit.
            Assert.Equal(new long[] { 3001, 3002, 3003, 3004 }, keywords.Select(k => k.KeywordId));
            KeywordEntity word = keywords[0];
            Assert.Equal("鲜花速递", word.KeywordName);
            Assert.Equal(2001, word.UnitId);
            Assert.Equal("品牌词", word.UnitName);
            Assert.Equal((int)WordMatchType.ExactMatch, word.MatchType);
            Assert.Equal("http://www.own-flowers.example/express", word.LinkUrl);
        }

        [Fact]
        public void GetMonitorFolderWithItsKeywords()
        {
            var folders = this.service.GetMonitorFolder(UserId, Cookie);

            Assert.Equal(new[] { "重点词", "移动词" }, folders.Select(f => f.Name));
            // A folder holds keyword ids only, and the ids are kept in the folder's own order.
            Assert.Equal(new long[] { 3001, 3003 }, folders[0].KeywordIds);
            Assert.Equal(new long[] { 3005 }, folders[1].KeywordIds);
        }

        [Fact]
        public void SyncAutoBidInfoReadsPlanUnitKeywordAndMissingIds()
        {
            // SyncAutoBidInfo fills these ref dictionaries keyed by id, with one float array for
            // each plan, unit or keyword and one array of region codes for each plan.
            IDictionary<long, float[]> plans = new Dictionary<long, float[]>(), units = new Dictionary<long, float[]>(), words = new Dictionary<long, float[]>();
            IDictionary<long, string[]> areas = new Dictionary<long, string[]>();

            // Unit ids are given but not checked; 9999 is an unknown keyword id and must not break
            // the read of 3001.
            var missing = this.service.SyncAutoBidInfo(Cookie, new long[] { 1001 }, new long[] { 2001 }, new long[] { 3001, 9999 }, ref plans, ref units, ref words, ref areas);

            Assert.Equal(new float[] { 21, 0, 0 }, plans[1001].Take(3));            // status, pause, all devices
            Assert.Equal(new[] { "1000", "2000" }, areas[1001]);                    // API codes of 北京, 上海
            Assert.Equal(new float[] { 1.0f, 31, 0 }, units[2001]);                 // bid, status, pause
            // Slot 0 is the bid, 1 the status, 2 the pause flag and 3 the match type; ReadKeyword
            // below reads slots 0 and 3 in the same way.
            Assert.Equal(new float[] { 2.5f, 41, 0, (int)WordMatchType.ExactMatch, 13, 0, 12 }, words[3001]);
            // Ids the endpoint does not know are returned under the kind of object they were asked
            // as, here "keyword".
            Assert.Equal(new long[] { 9999 }, missing["keyword"]);
        }

        [Fact]
        public void UploadPriceChangesTheBidAndThePosition()
        {
            Assert.Equal(3, CrawlerTests.CrawlPage("网上订花", 0, DeviceType.PC).AdPositionItem.Value.Rank);
            IDictionary<long, string> errors;

            // One known and one unknown id go in one call: the known one gets a status and the
            // unknown one only an error, and neither stops the other.
            IDictionary<long, int> status = this.service.UploadPrice(Cookie, new Dictionary<long, float> { { 3002, 3.0f }, { 9999, 1f } }, out errors);

            Assert.Equal(41, status[3002]);
            Assert.Equal(new long[] { 9999 }, errors.Keys);
            Assert.Equal(3.0f, ReadKeyword(3002)[0]);
            Assert.Equal(2, CrawlerTests.CrawlPage("网上订花", 0, DeviceType.PC).AdPositionItem.Value.Rank);
        }

        [Fact]
        public void UploadMatchTypeChangesIt()
        {
            IDictionary<long, string> errors = this.service.UploadMatchType(Cookie, new long[] { 3004, 9999 }, WordMatchType.ModifiedMatch);

            Assert.Equal(new long[] { 9999 }, errors.Keys);
            Assert.Equal((int)WordMatchType.ModifiedMatch, ReadKeyword(3004)[3]);
            // The second call checks that the change is not stuck on one value.
            this.service.UploadMatchType(Cookie, new long[] { 3004 }, WordMatchType.Precise);
            Assert.Equal((int)WordMatchType.Precise, ReadKeyword(3004)[3]);
        }

        [Fact]
        public void UploadMPriceFactorChangesItOnlyOnAllDevicePlans()
        {
            this.service.UploadMPriceFactor(Cookie, 1001, 1.5f);

            Assert.Equal(1.5f, ReadPlan(1001)[3]);
            var refused = Assert.Throws<AjaxRequestException>(() => this.service.UploadMPriceFactor(Cookie, 1002, 1.5f));
            Assert.Contains("全设备", refused.Message);
            Assert.Equal(1.0f, ReadPlan(1002)[3]);
        }

        [Fact]
        public void CookieWithoutTokenOrWithRefusedTokenFails()
        {
            // An empty cookie gives error code 801, and a cookie with only the id part gives 802.
            Assert.Equal("801", Assert.Throws<AjaxRequestException>(() => this.service.GetAllPlans(UserId, "", PerformanceTimeRange.All)).ErrorCode);
            Assert.Equal("802", Assert.Throws<AjaxRequestException>(() => this.service.GetAllPlans(UserId, "__cas__id__3=6300001", PerformanceTimeRange.All)).ErrorCode);

            const string refused = "__cas__st__3=forged; __cas__id__3=6300001";
            Assert.Equal("802", Assert.Throws<AjaxRequestException>(() => this.service.GetMonitorFolder(UserId, refused)).ErrorCode);
            IDictionary<long, string> errors;
            // With a refused cookie UploadPrice throws nothing: it returns null and lists every
            // requested id in errors.
            Assert.Null(this.service.UploadPrice(refused, new Dictionary<long, float> { { 3001, 9f } }, out errors));
            Assert.Equal(new long[] { 3001 }, errors.Keys);
            // UploadMatchType reports a refused cookie under the single key -1, not under each
            // requested id.
            Assert.Equal(new long[] { -1 }, this.service.UploadMatchType(refused, new long[] { 3001 }, WordMatchType.PlainMatch).Keys);
            Assert.Equal(new float[] { 2.5f, 41, 0, (int)WordMatchType.ExactMatch }, ReadKeyword(3001).Take(4));
        }

        private float[] ReadKeyword(long id)
        {
            IDictionary<long, float[]> plans, words;
            // Plan 1001 is passed along with the keyword id, so the keyword is read in the context
            // of that plan.
            this.Sync(new long[] { 1001 }, new[] { id }, out plans, out words);
            return words[id];
        }

        private float[] ReadPlan(long id)
        {
            IDictionary<long, float[]> plans, words;
            this.Sync(new[] { id }, null, out plans, out words);
            return plans[id];
        }

        /// <summary>
        /// Units and areas are filled by the call but thrown away, and unit ids are passed as null.
        /// </summary>
        private void Sync(long[] planIds, long[] keywordIds, out IDictionary<long, float[]> plans, out IDictionary<long, float[]> words)
        {
            plans = new Dictionary<long, float[]>();
            words = new Dictionary<long, float[]>();
            IDictionary<long, float[]> units = new Dictionary<long, float[]>();
            IDictionary<long, string[]> areas = new Dictionary<long, string[]>();
            this.service.SyncAutoBidInfo(Cookie, planIds, null, keywordIds, ref plans, ref units, ref words, ref areas);
        }
    }

    /// <summary>The stand-in's account with 17998 more keywords in unit 2002, so that this unit alone fills one keyword request.</summary>
    public sealed class BigUnitStandInFixture : StandInFixture
    {
        /// <summary>
        /// The callback edits the account JSON before the fixture serves it, appending keywords
        /// with ids 100000 to 117997 to unit 2002.
        /// </summary>
        public BigUnitStandInFixture() : base(account =>
        {
            JArray keywords = (JArray)account["keywords"];
            for (int i = 0; i < 17998; i++)
            {
                keywords.Add(new JObject { { "id", 100000 + i }, { "unitId", 2002 }, { "name", "鲜花" + i }, { "bid", 1.0 }, { "matchType", 63 } });
            }
        })
        {
        }
    }

    public class AjaxServiceBigUnitTests : IClassFixture<BigUnitStandInFixture>
    {
        [Fact]
        public void DownloadMaterialOfAPlanWhoseUnitAloneFillsOneRequest()
        {
            List<PlanEntity> plans = null;
            List<UnitEntity> units = new List<UnitEntity>();
            List<KeywordEntity> keywords = new List<KeywordEntity>();

            // The download runs on a pool thread so that a call that never returns fails the wait
            // below instead of blocking the test run.
            Task download = Task.Run(() => AjaxServiceFactory.GetIAjaxService().DownloadBaiduTuiguangMaterial(
                StandInFixture.UserId, StandInFixture.Cookie, 1001, PerformanceTimeRange.All, ref plans, ref units, ref keywords));

            Assert.True(download.Wait(TimeSpan.FromSeconds(60)), "the download does not end");
            // 18002 is the four keywords of plan 1001 plus the 17998 added ones, so no request may
            // drop or repeat a keyword.
            Assert.Equal(18002, keywords.Count);
            // The original keywords must keep the first places, ahead of all the added ones.
            Assert.Equal(new long[] { 3001, 3002, 3003, 3004 }, keywords.Take(4).Select(k => k.KeywordId));
        }
    }
}
