/*
 * Runs search-page crawls as a process-wide singleton. CrawlAsync adds an item to the pending list
 * and queues Crawl on the thread pool. Crawl claims the item only if it is still pending, so
 * CrawlerCancel can drop it first. Fetch then downloads and parses the page into AdItems or sets
 * Error, and the callback runs. Cookies handed over per account are kept with a set of speed
 * accounts, whose cookies serve accounts that have none of their own.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using VALNOTRA.AutoBid.Engine;
using VALNOTRA.Autobid.Common.Common;
using VALNOTRA.BaiduApiRank.Service;
using VALNOTRA.CrawlerComm;
using VALNOTRA.CrawlerEngine.Entity;

namespace VALNOTRA.CrawlerEngine.Service
{
    /// <summary>
    /// 百度结果页爬虫：GET 设置 BaiduSearchUrl ?wd=关键词&amp;area=Ajax地域码&amp;device=pc|mobile&amp;live=0|1，带账户Cookie；
    /// 解析页面中每条广告的元素 &lt;div class="ad" data-position="1|2|3|4" data-rank="n" data-url="显示域名" [data-deeplink="1"]&gt;，
    /// 按页面顺序。stubs/Program.cs 按此协议应答。
    /// </summary>
    public class CrawlerService
    {
        private static readonly CrawlerService instance = new CrawlerService();

        /// <summary>
        /// Captures the attribute text of any div tag containing class="ad" exactly, e.g. &lt;div
        /// data-rank="2" class="ad"&gt; matches but class="ad top" does not.
        /// </summary>
        private static readonly Regex AdRegex = new Regex("<div\\b([^>]*\\bclass=\"ad\"[^>]*)>", RegexOptions.IgnoreCase);

        /// <summary>
        /// Reads data-name="value" pairs; names are lowercased later, so data-Rank and data-rank
        /// give the same key.
        /// </summary>
        private static readonly Regex AttributeRegex = new Regex("data-(\\w+)=\"([^\"]*)\"", RegexOptions.IgnoreCase);

        /// <summary>
        /// Items queued but not yet started; the lock on this list also guards running.
        /// </summary>
        private readonly List<CrawlerItem> pending = new List<CrawlerItem>();

        /// <summary>
        /// Number of crawls currently inside Fetch, changed only under the pending lock.
        /// </summary>
        private int running = 0;

        private readonly Dictionary<long, string> cookies = new Dictionary<long, string>();

        /// <summary>
        /// Accounts whose cookie may stand in for accounts without one.
        /// </summary>
        private readonly HashSet<long> speedAccounts = new HashSet<long>();

        public static CrawlerService GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// 爬虫容量（Key）和排队加进行中的爬取数（Value）
        /// </summary>
        public KeyValuePair<int, int> CrawlerStateStatistics()
        {
            lock (this.pending)
            {
                // Value is queued plus running, e.g. 3 pending and 2 fetching give 5.
                return new KeyValuePair<int, int>(CommonConfigManager.InternalConfig.BidCrawlerTotalEquilibrium, this.pending.Count + this.running);
            }
        }

        /// <summary>
        /// 异步爬取，完成后以 CrawlerItem 回调；任务取消的请求不回调
        /// </summary>
        public void CrawlAsync(Action<CrawlerItem> callBack, BaiduCrawlerRequest request)
        {
            CrawlerItem item = new CrawlerItem { Request = request, CallBack = callBack };
            lock (this.pending)
            {
                this.pending.Add(item);
            }
            // The item is added before it is queued, so Crawl finds it unless CrawlerCancel
            // removed it in the meantime.
            ThreadPool.QueueUserWorkItem(obj => this.Crawl(item));
        }

        /// <summary>
        /// 取消这些任务尚未开始的爬取
        /// </summary>
        public void CrawlerCancel(int[] taskIds)
        {
            lock (this.pending)
            {
                // Only pending items are removed; a crawl already in Fetch still finishes and
                // calls back, while removed items never do.
                this.pending.RemoveAll(i => taskIds.Contains(i.Request.TaskId));
            }
        }

        /// <summary>
        /// 解析页面，按账户域名匹配（与API排名相同的匹配）
        /// </summary>
        public CrawlerResultBase GetCrawlerResult(CrawlerItem item)
        {
            // Wraps the parsed ads as an ApiAdResult so page ads go through the same matcher as
            // API results; AdItems is null when Fetch set Error.
            ApiAdResult page = new ApiAdResult { Keyword = item.Request.Keyword, AllAdItems = item.AdItems };
            return AutoBidCrawlerAPIV3.GetCrawlerResult(page, item.Request.DomainList, item.Request.GroupDomainList, item.Request.MacthType);
        }

        /// <summary>
        /// 交给爬虫账户的Cookie
        /// </summary>
        public void SetCookie(long accountId, string cookie, bool isSpeedAccount)
        {
            lock (this.cookies)
            {
                // A later call replaces both the account's cookie and its speed flag.
                this.cookies[accountId] = cookie;
                if (isSpeedAccount)
                {
                    this.speedAccounts.Add(accountId);
                }
                else
                {
                    this.speedAccounts.Remove(accountId);
                }
            }
        }

        /// <summary>
        /// 收回账户的Cookie
        /// </summary>
        public void RemoveCookie(long accountId)
        {
            lock (this.cookies)
            {
                this.cookies.Remove(accountId);
                this.speedAccounts.Remove(accountId);
            }
        }

        private void Crawl(CrawlerItem item)
        {
            lock (this.pending)
            {
                // Failing to remove means CrawlerCancel already took the item, so it ends here
                // without a callback.
                if (!this.pending.Remove(item))
                {
                    return;
                }
                // Incremented in the same lock as the removal, so the statistics count the item in
                // exactly one of the two states at all times.
                this.running++;
            }
            try
            {
                this.Fetch(item);
            }
            finally
            {
                // The finally keeps running accurate even if Fetch throws.
                lock (this.pending)
                {
                    this.running--;
                }
            }
            // Callback exceptions are logged and swallowed so they don't escape onto the thread
            // pool, where an unhandled exception would end the process.
            try
            {
                item.CallBack(item);
            }
            catch (Exception ex)
            {
                VALNOTRA.Common.LogHandlerService.DefaultLogger.WriteLog(ex);
            }
        }

        private void Fetch(CrawlerItem item)
        {
            BaiduCrawlerRequest request = item.Request;
            try
            {
                // e.g. keyword "a b", area 1, PC, not live appends
                // ?wd=a%20b&area=1&device=pc&live=0 to the configured base URL.
                string url = string.Format("{0}?wd={1}&area={2}&device={3}&live={4}", ConfigurationManager.AppSettings["BaiduSearchUrl"],
                    Uri.EscapeDataString(request.Keyword ?? string.Empty), request.AreaCode, request.DeviceType == DeviceType.PC ? "pc" : "mobile", request.Islive ? 1 : 0);
                HttpWebRequest web = (HttpWebRequest)WebRequest.Create(url);
                // 30 seconds; exceeding it raises WebException with status Timeout, which maps to
                // TimeOut below.
                web.Timeout = 30000;
                // Without any cookie, the request is sent with no Cookie header.
                string cookie = this.GetCookie(request.AccountId);
                if (!string.IsNullOrEmpty(cookie))
                {
                    web.Headers[HttpRequestHeader.Cookie] = cookie;
                }
                string html;
                // The body is read as UTF-8 regardless of the charset the response declares.
                using (WebResponse response = web.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    html = reader.ReadToEnd();
                }
                // An empty page is an error, whereas a page with no ad divs succeeds with an empty
                // AdItems list.
                if (string.IsNullOrEmpty(html))
                {
                    item.Error = new CrawlerError(CrawlerErrorDefine.NullOrEmpty, "Null or Empty");
                    return;
                }
                item.AdItems = ParsePage(html);
            }
            catch (WebException ex)
            {
                // HTTP error statuses also arrive as WebException; Response is null when no
                // response came back, e.g. on a DNS or connection failure.
                HttpWebResponse response = ex.Response as HttpWebResponse;
                // Checked in order: timeout first, then no response, then status code, e.g. HTTP
                // 429 gives OffenAccess and HTTP 500 gives OtherCrawlerErr.
                item.Error = new CrawlerError(ex.Status == WebExceptionStatus.Timeout ? CrawlerErrorDefine.TimeOut
                    : response == null ? CrawlerErrorDefine.NetworkErr
                    : response.StatusCode == HttpStatusCode.BadRequest ? CrawlerErrorDefine.InvalidArgument
                    : response.StatusCode == HttpStatusCode.NotFound ? CrawlerErrorDefine.InvalidArea
                    : response.StatusCode == HttpStatusCode.Unauthorized ? CrawlerErrorDefine.InvalidCookie
                    : response.StatusCode == HttpStatusCode.Forbidden ? CrawlerErrorDefine.VifCodeErr
                    : (int)response.StatusCode == 429 ? CrawlerErrorDefine.OffenAccess
                    : CrawlerErrorDefine.OtherCrawlerErr, ex.Message);
                if (response != null)
                {
                    // Closing the error response releases its connection.
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including one thrown by ParsePage, becomes OtherCrawlerErr
                // and leaves AdItems unset.
                item.Error = new CrawlerError(CrawlerErrorDefine.OtherCrawlerErr, ex.Message);
            }
        }

        /// <summary>
        /// 账户自己的Cookie，没有则用一个加速账户的Cookie
        /// </summary>
        private string GetCookie(long accountId)
        {
            lock (this.cookies)
            {
                string cookie;
                if (this.cookies.TryGetValue(accountId, out cookie))
                {
                    return cookie;
                }
                // Every id in speedAccounts also has a cookie, since both are updated together
                // under this lock, so the indexer can't miss. HashSet order is unspecified, so
                // which speed account is used is arbitrary; the result is null when there is none.
                return this.speedAccounts.Select(id => this.cookies[id]).FirstOrDefault();
            }
        }

        private static List<AdInformation> ParsePage(string html)
        {
            List<AdInformation> ads = new List<AdInformation>();
            foreach (Match ad in AdRegex.Matches(html))
            {
                // Attributes become a map keyed by lowercased name; a repeated data attribute
                // makes ToDictionary throw, which fails the whole page.
                Dictionary<string, string> data = AttributeRegex.Matches(ad.Groups[1].Value).Cast<Match>()
                    .ToDictionary(m => m.Groups[1].Value.ToLower(), m => WebUtility.HtmlDecode(m.Groups[2].Value));
                string deepLink;
                // position, rank and url are required: a missing one throws KeyNotFoundException
                // and a non-number throws FormatException, both caught in Fetch. deeplink defaults
                // to 0, and a position such as 7 becomes an undefined PositionType without error.
                ads.Add(new AdInformation
                {
                    PostionType = (PositionType)int.Parse(data["position"]),
                    Rank = int.Parse(data["rank"]),
                    DisplayUrl = data["url"],
                    IsDeepLink = data.TryGetValue("deeplink", out deepLink) ? int.Parse(deepLink) : 0
                });
            }
            // Ads stay in page order.
            return ads;
        }
    }
}
