/*
 * Sends keyword rank queries to an HTTP JSON endpoint on thread-pool threads and hands each parsed
 * result to the request's own callback. A static counter tracks how many submitted keywords are
 * still waiting for an answer. GetRank turns request failures and parse errors into a result
 * carrying an Error message instead of throwing. Exceptions thrown by the callback are logged and
 * not rethrown.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using VALNOTRA.Common;
using VALNOTRA.CrawlerComm;

namespace VALNOTRA.BaiduApiRank.Service
{
    /// <summary>
    /// 通过排名API异步查询关键词排名：POST JSON {"userid","device":"pc"|"mobile","region","keywords":[...]} 到设置 BaiduApiRankUrl，
    /// 解析回答 {"quota":剩余配额,"results":[{"keyword","ads":[{"domain","position","rank","deeplink"}]}],"error"}。
    /// stubs/Program.cs 按此协议应答。
    /// </summary>
    public static class ApiRankCrawlerService
    {
        /// <summary>
        /// The counter is shared by all threads; it changes only through Interlocked and is read
        /// with VolatileRead.
        /// </summary>
        private static int pendingKeywordCount = 0;

        /// <summary>
        /// 已提交、尚未回答的关键词数
        /// </summary>
        public static int GetPendingKeywordCount()
        {
            return Thread.VolatileRead(ref pendingKeywordCount);
        }

        /// <summary>
        /// 异步查询，完成后填 Result 并回调 RequestCallBack
        /// </summary>
        public static void IntoAysncApiCrawler(ApiRankRequest request)
        {
            // The count is raised before queuing, so it includes requests not yet started; e.g. a
            // batch of 50 keywords adds 50 and later subtracts 50.
            Interlocked.Add(ref pendingKeywordCount, request.Keywords.Count);
            ThreadPool.QueueUserWorkItem(obj =>
            {
                try
                {
                    request.Result = GetRank(request);
                }
                finally
                {
                    // The decrement is in finally and happens before the callback, so the callback
                    // already sees a count without this batch.
                    Interlocked.Add(ref pendingKeywordCount, -request.Keywords.Count);
                }
                try
                {
                    // The callback runs on the pool thread, and its exceptions are caught so they
                    // do not escape the work item.
                    request.RequestCallBack(request);
                }
                catch (Exception ex)
                {
                    LogHandlerService.DefaultLogger.WriteLog(ex);
                }
            });
        }

        private static ApiRankResult GetRank(ApiRankRequest request)
        {
            ApiRankResult result = new ApiRankResult();
            try
            {
                JObject body = new JObject
                {
                    { "userid", request.AccountId },
                    { "device", request.DeviceCode == ApiRankDevice.PC ? "pc" : "mobile" },
                    { "region", request.RegionApiCode },
                    { "keywords", new JArray(request.Keywords) }
                };
                string response;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                    response = client.UploadString(ConfigurationManager.AppSettings["BaiduApiRankUrl"], body.ToString());
                }
                JObject json = JObject.Parse(response);
                // A missing quota field is read as 0.
                result.LeftQuota = (int?)json["quota"] ?? 0;
                result.Error = (string)json["error"];
                // Results are parsed only when the reply has no error; otherwise ApiAdResults
                // keeps its default.
                if (result.Error == null && json["results"] != null)
                {
                    // Each numeric position value is cast straight to PositionType; a missing
                    // deeplink becomes 0, and any other malformed field throws into the catch
                    // below.
                    result.ApiAdResults = json["results"].Select(r => new ApiAdResult
                    {
                        Keyword = (string)r["keyword"],
                        AllAdItems = r["ads"].Select(a => new AdInformation
                        {
                            DisplayUrl = (string)a["domain"],
                            PostionType = (PositionType)(int)a["position"],
                            Rank = (int)a["rank"],
                            IsDeepLink = (int?)a["deeplink"] ?? 0
                        }).ToList()
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                // Network, HTTP and JSON failures all end up here as a message; fields already
                // set, such as LeftQuota, keep their values.
                result.Error = ex.Message;
            }
            return result;
        }
    }
}
