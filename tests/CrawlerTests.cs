/*
 * Finds a keyword's ad position for the account's domain in two ways, and checks the rank, side
 * and counts each path reports. CrawlPage feeds a BaiduCrawlerRequest to
 * CrawlerService.CrawlAsync, waits on an event for its callback, and turns the crawled item into a
 * CrawlerResultBase. Rank sends keywords to ApiRankCrawlerService and reads the result from the
 * request once its callback fires. AutoBidCrawlerAPIV3.GetCrawlerResult then matches each API
 * result against the same domain list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VALNOTRA.AutoBid.Engine;
using VALNOTRA.BaiduApiRank.Service;
using VALNOTRA.CrawlerComm;
using VALNOTRA.CrawlerEngine.Entity;
using VALNOTRA.CrawlerEngine.Service;
using Xunit;

namespace VALNOTRA.AutoBid.Tests
{
    /// <summary>A keyword's position for the account's domain, on the stand-in's result page and through its rank API.</summary>
    [Collection(StandInCollection.Name)]
    public class CrawlerTests
    {
        /// <summary>
        /// The one domain matched in every result; an ad counts as the account's only when its
        /// domain is in this list.
        /// </summary>
        private static readonly List<string> Domains = new List<string> { StandInFixture.Domain };

        [Fact]
        public void PageGivesThePositionOfTheAccountsAd()
        {
            // 鲜花速递 bids 2.5 under four of its competitors' bids (5, 4, 3, 2, 1.2): 4th in the main column
            CrawlerResultBase pc = CrawlPage("鲜花速递", 1, DeviceType.PC);
            Assert.Equal(PositionType.Left, pc.AdPositionItem.Value.PostionType);
            Assert.Equal(4, pc.AdPositionItem.Value.Rank);
            Assert.Equal("www.flower-c.example", pc.AdPositionItem.LastItem.DisplayUrl);
            Assert.Equal(5, pc.LeftCount);
            // Besides the account's own rank, the page counts five ads in the left column and one
            // on the right.
            Assert.Equal(1, pc.RightCount);

            // 同城送花 runs in a mobile-only plan: 3rd on top of the mobile page, absent from the PC page
            CrawlerResultBase mobile = CrawlPage("同城送花", 0, DeviceType.Mobile);
            Assert.Equal(PositionType.Head, mobile.AdPositionItem.Value.PostionType);
            Assert.Equal(3, mobile.AdPositionItem.Value.Rank);
            // The same keyword crawled for PC has no ad for the domain, so AdPositionItem is null
            // rather than an empty item.
            Assert.Null(CrawlPage("同城送花", 0, DeviceType.PC).AdPositionItem);
        }

        [Fact]
        public void UnknownKeywordHasNoShowOnThePage()
        {
            CrawlerResultBase result = CrawlPage("不存在的关键词", 0, DeviceType.PC);

            Assert.Null(result.AdPositionItem);
            // Both the position and the full ad list are empty for a keyword with no ads.
            Assert.Empty(result.AllAdItems);
        }

        [Fact]
        public void RankApiGivesThePositionAndCountsTheQuotaDown()
        {
            // The first request asks for two keywords and the second for one; both need the API's
            // quota.
            ApiRankResult first = Rank("生日鲜花", "不存在的关键词");
            ApiRankResult second = Rank("生日鲜花");

            Assert.Null(first.Error);
            // The second call, with one keyword, reports exactly one less quota left than the
            // first.
            Assert.Equal(first.LeftQuota - 1, second.LeftQuota);
            // 生日鲜花 bids 0.9 under six competitors: 2nd on the right
            CrawlerResultBase found = AutoBidCrawlerAPIV3.GetCrawlerResult(first.ApiAdResults[0], Domains, null, Matchtype.Accurate);
            Assert.Equal(PositionType.Right, found.AdPositionItem.Value.PostionType);
            Assert.Equal(2, found.AdPositionItem.Value.Rank);
            Assert.Equal("不存在的关键词", first.ApiAdResults[1].Keyword);
            // Results come back in request order, and the keyword without ads matches no position.
            Assert.Null(AutoBidCrawlerAPIV3.GetCrawlerResult(first.ApiAdResults[1], Domains, null, Matchtype.Accurate).AdPositionItem);
        }

        /// <summary>Crawls a keyword's page as the engine does and matches the account's domain in it.</summary>
        internal static CrawlerResultBase CrawlPage(string keyword, int area, DeviceType device)
        {
            CrawlerItem crawled = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // The callback stores the item and then signals, so the item is set once Wait
                // returns true.
                CrawlerService.GetInstance().CrawlAsync(item => { crawled = item; done.Set(); }, new BaiduCrawlerRequest
                {
                    TaskId = 1, AccountId = StandInFixture.UserId, Keyword = keyword, AreaCode = area, DeviceType = device,
                    DomainList = Domains, MacthType = Matchtype.Accurate
                });
                // Gives up after 30 seconds with a message, so a crawler that never calls back
                // fails the test instead of hanging it.
                Assert.True(done.Wait(30000), "the page crawler did not call back");
            }
            // A crawl error is checked before conversion, so a failed crawl is reported as such
            // and not as a missing position.
            Assert.Null(crawled.Error);
            return CrawlerService.GetInstance().GetCrawlerResult(crawled);
        }

        private static ApiRankResult Rank(params string[] keywords)
        {
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // The callback only signals; the answer is taken from request.Result after the
                // wait.
                ApiRankRequest request = new ApiRankRequest
                {
                    TaskId = 1, AccountId = StandInFixture.UserId, DeviceCode = ApiRankDevice.PC, RegionApiCode = 1000,
                    Keywords = keywords.ToList(), RequestCallBack = r => done.Set()
                };
                ApiRankCrawlerService.IntoAysncApiCrawler(request);
                Assert.True(done.Wait(30000), "the rank API did not call back");
                return request.Result;
            }
        }
    }
}
