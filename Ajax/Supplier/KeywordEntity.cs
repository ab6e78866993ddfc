/*
 * Maps one keyword row from the service's JSON onto properties through Newtonsoft JsonProperty
 * names. It carries the keyword's plan and unit, status codes, bids, match settings, PC and mobile
 * quality scores, link URLs, and performance figures (shows, clicks, cost, conversions, average
 * price). Bid and UnitBid are strings, so callers must parse them before doing arithmetic. The
 * nullable quality scores accept a JSON null, while the plain int fields do not.
 */
using Newtonsoft.Json;

namespace VALNOTRA.Ajax.Supplier
{
    public class KeywordEntity
    {
        /// <summary>
        /// The same winfoid field is read as the keyword ID in the monitor-folder results.
        /// </summary>
        [JsonProperty("winfoid")]
        public long KeywordId { get; set; }

        [JsonProperty("showword")]
        public string KeywordName { get; set; }

        [JsonProperty("planid")]
        public long PlanId { get; set; }

        [JsonProperty("unitid")]
        public long UnitId { get; set; }

        [JsonProperty("planname")]
        public string PlanName { get; set; }

        [JsonProperty("unitname")]
        public string UnitName { get; set; }

        /// <summary>
        /// Status comes from wordstat and is separate from the pausestat value in PauseStatus. Both
        /// are raw ints with no enum mapping here.
        /// </summary>
        [JsonProperty("wordstat")]
        public int Status { get; set; }

        /// <summary>
        /// 关键词推广状态
        /// </summary>
        [JsonProperty("pausestat")]
        public int PauseStatus { get; set; }

        /// <summary>
        /// 出价
        /// </summary>
        [JsonProperty("bid")]
        public string Bid { get; set; }

        /// <summary>
        /// 单元出价
        /// </summary>
        [JsonProperty("unitbid")]
        public string UnitBid { get; set; }

        /// <summary>
        /// 匹配方式
        /// </summary>
        [JsonProperty("wmatch")]
        public int MatchType { get; set; }

        /// <summary>
        /// 短语匹配的控制方式
        /// </summary>
        [JsonProperty("wctrl")]
        public int ExactPhrase { get; set; }

        /// <summary>
        /// PC质量度
        /// </summary>
        [JsonProperty("pcqscore")]
        public int? PcQScore { get; set; }

        /// <summary>
        /// 移动质量度
        /// </summary>
        [JsonProperty("mqscore")]
        public int? MQScore { get; set; }

        /// <summary>
        /// 到访地址
        /// </summary>
        [JsonProperty("wurl")]
        public string LinkUrl { get; set; }

        /// <summary>
        /// The shadow_wurl and shadow_mwurl fields are read into their own *New properties, so the
        /// regular and shadow URLs for PC and mobile are held side by side.
        /// </summary>
        [JsonProperty("shadow_wurl")]
        public string LinkUrlNew { get; set; }

        [JsonProperty("mwurl")]
        public string MobileLinkUrl { get; set; }

        [JsonProperty("shadow_mwurl")]
        public string MobileLinkUrlNew { get; set; }

        #region 效果数据
        /// <summary>
        /// 展现
        /// </summary>
        [JsonProperty("shows")]
        public int Show { get; set; }

        /// <summary>
        /// 点击量
        /// </summary>
        [JsonProperty("clks")]
        public int Click { get; set; }

        /// <summary>
        /// 消费
        /// </summary>
        [JsonProperty("paysum")]
        public double Cost { get; set; }

        /// <summary>
        /// 转化
        /// </summary>
        [JsonProperty("trans")]
        public int Conversion { get; set; }

        /// <summary>
        /// 平均点击价格
        /// </summary>
        [JsonProperty("avgprice")]
        public double AvgPrice { get; set; }
        #endregion
    }
}
