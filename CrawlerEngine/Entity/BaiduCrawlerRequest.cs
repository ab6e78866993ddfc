using System.Collections.Generic;
using VALNOTRA.CrawlerComm;

namespace VALNOTRA.CrawlerEngine.Entity
{
    /// <summary>
    /// 百度结果页爬虫请求
    /// </summary>
    public class BaiduCrawlerRequest
    {
        /// <summary>
        /// 任务ID，取消任务时用
        /// </summary>
        public int TaskId { get; set; }

        /// <summary>
        /// 账户ID，取该账户的Cookie
        /// </summary>
        public long AccountId { get; set; }

        /// <summary>
        /// 关键词
        /// </summary>
        public string Keyword { get; set; }

        /// <summary>
        /// 地域（Ajax地域码）
        /// </summary>
        public int AreaCode { get; set; }

        public DeviceType DeviceType { get; set; }

        public SearchEngineType SearchEngineType { get; set; }

        /// <summary>
        /// 账户的域名
        /// </summary>
        public List<string> DomainList { get; set; }

        /// <summary>
        /// 域名组
        /// </summary>
        public List<string> GroupDomainList { get; set; }

        /// <summary>
        /// 域名匹配方式
        /// </summary>
        public Matchtype MacthType { get; set; }

        /// <summary>
        /// 实况爬取
        /// </summary>
        public bool Islive { get; set; }
    }
}
