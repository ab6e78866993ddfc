using VALNOTRA.CrawlerComm;

namespace VALNOTRA.CrawlerEngine.Entity
{
    /// <summary>
    /// 百度爬虫结果
    /// </summary>
    public class BaiduCrawlerResult : CrawlerResultBase
    {
        /// <summary>
        /// 深度推广项
        /// </summary>
        public AdInformation DeepLinkItem { get; set; }

        /// <summary>
        /// 品牌推广项
        /// </summary>
        public AdInformation BrandAdItem { get; set; }
    }
}
