/*
 * Common shape of a parsed result page: all ads, the account's matched ad with its neighbors,
 * domain-group matches, per-position counts and the page HTML; CrawlerService.GetCrawlerResult
 * returns this type.
 */
using System.Collections.Generic;
using VALNOTRA.CrawlerComm;

namespace VALNOTRA.CrawlerEngine.Entity
{
    /// <summary>
    /// 爬虫结果
    /// </summary>
    public abstract class CrawlerResultBase
    {
        /// <summary>
        /// 所有广告
        /// </summary>
        public List<AdInformation> AllAdItems { get; set; }

        /// <summary>
        /// 匹配到的账户广告
        /// </summary>
        public AdPositionItem AdPositionItem { get; set; }

        /// <summary>
        /// 匹配到的域名组广告
        /// </summary>
        public List<AdInformation> GroupAdItems { get; set; }

        public int LeftCount { get; set; }

        public int TopCount { get; set; }

        public int RightCount { get; set; }

        public string Html { get; set; }
    }
}
