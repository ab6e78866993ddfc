/*
 * Maps one ad unit from JSON: ids, name, status, bid, pause state, negative words, and show,
 * click, cost and conversion totals. The bid arrives as a string; SyncAutoBidInfo converts it with
 * Convert.ToSingle and packs Id, Status and PauseStatus into its float arrays. Performance counts
 * are ints and cost is a double.
 */
using Newtonsoft.Json;
using VALNOTRA.Ajax.Supplier.AjaxModel;

namespace VALNOTRA.Ajax.Supplier
{
    public class UnitEntity
    {
        [JsonProperty("unitid")]
        public long Id { get; set; }

        [JsonProperty("unitname")]
        public string Name { get; set; }

        /// <summary>
        /// The plan this unit belongs to.
        /// </summary>
        [JsonProperty("planid")]
        public long PlanId { get; set; }

        /// <summary>
        /// Unit status code as sent by the server; SyncAutoBidInfo stores it beside PauseStatus.
        /// </summary>
        [JsonProperty("unitstat")]
        public int Status { get; set; }

        /// <summary>
        /// 出价
        /// </summary>
        [JsonProperty("unitbid")]
        public string Bid { get; set; }

        /// <summary>
        /// 单元推广状态
        /// </summary>
        [JsonProperty("pausestat")]
        public int PauseStatus { get; set; }

        /// <summary>
        /// 单元否词
        /// </summary>
        [JsonProperty("negative")]
        public string[] Negative { get; internal set; }

        #region 效果数据
        /// <summary>
        /// 展现
        /// </summary>
        [JsonProperty("shows")]
        public int Show { get; internal set; }

        /// <summary>
        /// 点击量
        /// </summary>
        [JsonProperty("clks")]
        public int Click { get; internal set; }

        /// <summary>
        /// 消费
        /// </summary>
        [JsonProperty("paysum")]
        public double Cost { get; internal set; }

        /// <summary>
        /// 转化
        /// </summary>
        [JsonProperty("trans")]
        public int Conversion { get; internal set; }
        #endregion
    }
}
