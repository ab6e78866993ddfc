/*
 * Travels through one crawl: CrawlAsync stores the request and callback, Fetch fills either
 * AdItems or Error, and the callback then receives this same item.
 */
using System;
using System.Collections.Generic;
using VALNOTRA.CrawlerComm;

namespace VALNOTRA.CrawlerEngine.Entity
{
    /// <summary>
    /// 一次爬取：请求、页面上的广告或错误
    /// </summary>
    public class CrawlerItem
    {
        public BaiduCrawlerRequest Request { get; set; }

        /// <summary>
        /// 错误，成功时为null
        /// </summary>
        public CrawlerError Error { get; set; }

        /// <summary>
        /// 页面上的广告，按页面顺序
        /// </summary>
        internal List<AdInformation> AdItems { get; set; }

        internal Action<CrawlerItem> CallBack { get; set; }
    }
}
